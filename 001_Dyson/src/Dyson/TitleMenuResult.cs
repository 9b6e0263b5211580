/*
 * Enumerates title menu outcomes; Nothing, listed first, is the default zero value.
 */
namespace Dyson
{
	public enum TitleMenuResult
	{
		Nothing, Quit, ShowHelp,
		Play, Play2, Play3, Play4, Play5, Play6, Options, VersionCheck
	}
}
