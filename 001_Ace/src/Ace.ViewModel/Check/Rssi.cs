/*
 * Turns an RSSI reading into a signal strength fraction from 0 to 1, clamping its magnitude to
 * 60..100 so that stronger readings give 1 and weaker ones give 0.
 */
using System;

namespace Ace.ViewModel.Check
{
    public class Rssi
    {
        public Rssi(int value)
        {
            _value = value;
        }

        public double ToSignalStrength()
        {

            if (_value >= 0)
                return 0; //Invalid value, so no strength

            var absoluteValue = Math.Abs(_value);
            if (absoluteValue < AbsoluteRssiNearValueThreshold) absoluteValue = AbsoluteRssiNearValueThreshold;
            if (absoluteValue > AbsoluteRssiFarValueThreshold) absoluteValue = AbsoluteRssiFarValueThreshold;

            // Example: -75 gives (100 - 75) / 40 = 0.625; the divisor 40 is the width of the
            // 60..100 clamp window.
            var difference = (double)AbsoluteRssiFarValueThreshold - absoluteValue;
            var fullRange = 40.0;
            var percentage = difference / fullRange;
            return percentage;
        }

        private const int AbsoluteRssiNearValueThreshold = 60;
        private const int AbsoluteRssiFarValueThreshold = 100;
        private readonly int _value;
    }
}
