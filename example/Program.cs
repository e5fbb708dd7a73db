using System;

namespace Evneno.CountryKit.Water.Example
{
    /// <summary>
    /// The host's part at start: it creates the plug-in and asks for its licence before it
    /// loads it.
    /// </summary>
    public class Program
    {
        public static int Main()
        {
            DocumentPlugIn oPlugIn = new DocumentPlugIn();
            if (!oPlugIn.LicenseAvailable())
            {
                Console.WriteLine("Evneno CountryKit - Water: the plug-in is not licensed, so it is not loaded.");
                return 1;
            }
            Console.WriteLine("Evneno CountryKit - Water: the plug-in is licensed and loaded.");
            return 0;
        }
    }
}
