using System.Windows.Forms;

namespace NetShopEngine
{
    /// <summary>
    /// The program's browser element. Under Mono there is no browser engine: it shows nothing and
    /// its Document stays null.
    /// </summary>
    public class MyWebBrowser : WebBrowser
    {
    }
}
