/*
 * Distinguishes two request kinds: by parameters or by directory.
 */
namespace MapOperator.Runtime.Configs
{
	public enum RequestType
	{
		Parameters,
		Directory
	}
}
