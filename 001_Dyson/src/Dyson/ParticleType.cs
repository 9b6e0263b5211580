/*
 * Lists five particle kinds; Warning, listed first, is the default zero value.
 */
namespace Dyson
{
	enum ParticleType
	{
		Warning, Circle, Spot, Wing, Smoke
	}
}
