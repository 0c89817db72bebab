// Plays Android's part for Ace: starts MainActivity (its intent's data the deep link given, e.g. aceonsite://install/1234)
// and runs its lifecycle; then the console is the phone's screen and touch.
// Settings: ACE_DEVICES, ACE_CLOUD_URL, ACE_OFFLINE, ACE_POSITION, ACE_SETTINGS, ACE_DATA.
using System;
using System.Linq;
using Ace.Droid;
using Android.Host;

namespace AceDroid
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var phone = Phone.Start<MainActivity>(args.FirstOrDefault());
            new Screen(phone).Run(Console.In, Console.Out);
            if (!phone.Activity.IsFinishing)
            {
                phone.Close();
            }
        }
    }
}
