// Stand-in for the platform layer's PlatformUserID: which platform account a map pin belongs to; only passed along here.
namespace Splatform
{
    public partial struct PlatformUserID
    {
    }
}
