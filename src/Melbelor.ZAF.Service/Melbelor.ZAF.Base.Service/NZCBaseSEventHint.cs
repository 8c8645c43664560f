namespace Melbelor.ZAF.Base.Service
{
	/// <summary>
	/// Base of the data that travels with an application event
	/// </summary>
	public class NZCBaseSEventHintBase
	{
	}

	/// <summary>
	/// Carries one object of type T with an application event
	/// </summary>
	public class NZCBaseSEventHint<T> : NZCBaseSEventHintBase
	{
		/// <summary>
		/// Creates the hint for the given data
		/// </summary>
		public NZCBaseSEventHint( T data )
		{
			Data = data;
		}

		/// <summary>
		/// The data that changed
		/// </summary>
		public T Data { get; private set; }
	}
}
