/*
 * Pauses five seconds, then divides one by a flag set from the first argument.
 */
using System.Threading.Tasks;

namespace CrashTool
{
    class Program
    {
        static void Main(string[] args)
        {
            Task.Delay(5000).Wait();
            int x = 0;
            if (args[0] != null)
                x = 1;
            int y = 1/x;
        }
    }
}
