namespace LitJson
{
	/// <summary>
	/// Json 数据类型
	/// </summary>
	public enum JsonType
	{
		/// <summary>
		/// Kind of value held by a JSON node; None means not yet set.
		/// </summary>
		None,

		Object,
		Array,
		String,
		Int,
		Long,
		Double,
		Boolean
	}
}
