// Stands for Plugin.CurrentActivity: AuthDroid names CrossCurrentActivity in a using alias and uses none of its members.
namespace Plugin.CurrentActivity
{
    public class CrossCurrentActivity
    {
    }
}
