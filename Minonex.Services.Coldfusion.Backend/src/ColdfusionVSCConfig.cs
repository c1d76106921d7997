// The platform's exceptions, imported by the component's files; none of them is used.
namespace Minonex.Common.Exceptions {}

namespace Minonex.Services.Coldfusion.Backend
{
	/// <summary>
	/// The Coldfusion component's per-site settings; none are kept yet.
	/// </summary>
	public class ColdfusionVSCConfig
	{
	}
}
