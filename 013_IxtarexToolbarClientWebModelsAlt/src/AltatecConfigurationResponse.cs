/*
 * Mutable settings holder whose properties start with defaults, so a partly filled instance keeps
 * a one-day cache lifetime and LV values, while HostIpAddress and TransactionApiSettings stay null
 * until set.
 */
namespace Ixtarex.Toolbar.Client.Web.Models.Altatec;

public class AltatecConfigurationResponse
{
	public TimeSpan CacheLifetime { get; set; } = TimeSpan.FromDays(1);

	public string HostIpAddress { get; set; } = null;

	public int ApplicationType { get; set; } = 2;

	public string Uci { get; set; } = "LV"; // default

	public string VolumeGroup { get; set; } = "LV"; // default

	public TransactionApi TransactionApiSettings { get; set; } = null;
}

public class TransactionApi
{
	public string ApplicationId { get; set; } = null;
}
