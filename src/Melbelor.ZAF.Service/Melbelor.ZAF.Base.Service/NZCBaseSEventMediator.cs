using System.Collections.Generic;

namespace Melbelor.ZAF.Base.Service
{
	/// <summary>
	/// Passes the application events of one experiment to its subscribers, on the sender's thread
	/// </summary>
	public class NZCBaseSEventMediator
	{
		private List<ApplicationEventHandler> m_lstHandlers = new List<ApplicationEventHandler>();

		/// <summary>
		/// Adds a receiver of all events
		/// </summary>
		public void Subscribe( ApplicationEventHandler handler )
		{
			lock ( m_lstHandlers )
				m_lstHandlers.Add(handler);
		}

		/// <summary>
		/// Removes a receiver
		/// </summary>
		public void Unsubscribe( ApplicationEventHandler handler )
		{
			lock ( m_lstHandlers )
				m_lstHandlers.Remove(handler);
		}

		/// <summary>
		/// Sends an event without hint to every subscriber, in the order they subscribed
		/// </summary>
		public void Send( ApplicationEvent e )
		{
			Send(e, null);
		}

		/// <summary>
		/// Sends an event with its hint to every subscriber, in the order they subscribed
		/// </summary>
		public void Send( ApplicationEvent e, NZCBaseSEventHintBase hint )
		{
			ApplicationEventHandler[] handlers;
			lock ( m_lstHandlers )
				handlers = m_lstHandlers.ToArray();

			foreach ( ApplicationEventHandler handler in handlers )
				handler(e, hint);
		}
	}
}
