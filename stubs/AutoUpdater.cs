// Stand-in for the Iyond.Utility auto-update service: it finds no update.
namespace Iyond.Utility
{
    public class AutoUpdater
    {
        public void Update()
        {
        }
    }
}
