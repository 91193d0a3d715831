/*
 * Exposes an internal static assembly field on a class with an explicit, empty static constructor.
 */
namespace Telsalin
{
    using System.Web.UI;
    using System.Web;
    using System.Reflection;


 public class TelsalinLocalBridgeLoader
    {

        internal static Assembly assembly;

        static TelsalinLocalBridgeLoader()
        {
        }
    }
}
