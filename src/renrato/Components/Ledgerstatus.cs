namespace midarex_daltevex.BusinessPlatform
{
	/// <summary>Edit mode of a ledger document as posted by the client.</summary>
	public enum Ledgerstatus : byte
	{
		数据录入 = 1,
		修改恢复 = 2
	}
}
