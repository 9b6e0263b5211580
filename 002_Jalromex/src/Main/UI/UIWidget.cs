namespace Jalromex.UI
{
}
