namespace Minonex.Services.MySQL.backend
{
	/// <summary>
	/// The MySQL component's per-site settings; none are kept yet.
	/// </summary>
	public class MySQLVSCConfig
	{
	}
}
