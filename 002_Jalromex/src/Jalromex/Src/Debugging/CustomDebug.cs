namespace Jalromex.Debugging
{
}
