// Stand-in for the Sunisoft.IrisSkin skin renderer: it draws nothing.
namespace Sunisoft.IrisSkin
{
    public class SkinEngine : System.ComponentModel.Component
    {
    }
}
