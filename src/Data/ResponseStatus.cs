namespace MapOperator.Runtime.Data
{
	/// <summary>
	/// use to determinate status of request.
	/// </summary>
	public enum ResponseStatus
	{
		/// <summary>
		/// Outcome of a request: success, missing data or failure.
		/// </summary>
		Ok,

		NotFound,

		Error
	}
}
