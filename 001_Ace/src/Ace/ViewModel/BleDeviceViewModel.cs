/*
 * Holds one Bluetooth device's display state: identity, a signal strength bucketed into levels, an
 * Ocv voltage classified into a VoltageStatus, and flags for range and refresh. Both constructors
 * leave OcvSet false until a usable voltage arrives, and the IDevice constructor starts
 * SignalStrength at 0. MacAddress, IsBattery and IsGateway are derived from the name on each read.
 */
using System;
using Ace.Ble.BattByte;
using Ace.Common;
using Ace.ViewModel.Battery;
using Ace.ViewModel.Check;
using Prism.Mvvm;
using ReactiveBluetooth.Core.Central;

namespace Ace.ViewModel
{
    public class BleDeviceViewModel : BindableBase
    {
        private Guid _id;
        private string _name;
        private double _ocv;
        private double _signalStrength;
        private int _signalStrengthLevel;
        private bool _inRange;
        private bool _refreshing;
        private VoltageStatus _voltageStatus;
        private bool _ocvSet;

        public BleDeviceViewModel(Guid id, string name, double signalStrength)
        {
            Id = id;
            Name = name;
            SignalStrength = signalStrength;
            OcvSet = false;
        }

        public BleDeviceViewModel(IDevice device)
        {
            Id = device.Uuid;
            Name = device.Name;
            SignalStrength = 0.0;
            OcvSet = false;
        }

        public Guid Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public double SignalStrength
        {
            get => _signalStrength;
            set
            {
                SetProperty(ref _signalStrength, value);

                // Buckets the value into levels 0 to 4 in steps of 0.2. A value of 0.2 or less
                // gives 0 and anything above 0.8 gives 4, so 0.55 gives 2 and 0.81 gives 4.
                if (value <= 0.2)
                {
                    SignalStrengthLevel = 0;
                }
                else if (value > 0.2 && value <= 0.4)
                {
                    SignalStrengthLevel = 1;
                }
                else if (value > 0.4 && value <= 0.6)
                {
                    SignalStrengthLevel = 2;
                }
                else if (value > 0.6 && value <= 0.8)
                {
                    SignalStrengthLevel = 3;
                }
                else
                {
                    SignalStrengthLevel = 4;
                }
            }
        }

        public int SignalStrengthLevel
        {
            get => _signalStrengthLevel;
            set => SetProperty(ref _signalStrengthLevel, value);
        }

        public double Ocv
        {
            get => _ocv;
            set
            {
                // Readings below 0.01 are dropped entirely, leaving Ocv, VoltageStatus and OcvSet
                // unchanged, so a zero reading never marks the voltage as set.
                if (value < 0.01)
                {
                    return;
                }

                // Up to 10.0 is DontInstall, above 10.0 and below 12.9 is Charge, and 12.9 or more
                // is Ok. For example, 12.5 gives Charge and 12.9 gives Ok. The status is set
                // before the value is stored.
                if (value <= 10.0)
                {
                    VoltageStatus = VoltageStatus.DontInstall;
                }
                else if (value > 10.0 && value < 12.9)
                {
                    VoltageStatus = VoltageStatus.Charge;
                }
                else
                {
                    VoltageStatus = VoltageStatus.Ok;
                }
                SetProperty(ref _ocv, value);
                OcvSet = true;

            }
        }

        public bool OcvSet
        {
            get => _ocvSet;
            set => SetProperty(ref _ocvSet, value);
        }

        public int ConnectionAttempts { get; set; }

        public bool Refreshing
        {
            get => _refreshing;
            set => SetProperty(ref _refreshing, value);
        }

        public DateTimeOffset LastUpdated { get; set; }

        public VoltageStatus VoltageStatus
        {
            get => _voltageStatus;
            set => SetProperty(ref _voltageStatus, value);
        }

        public bool IsBattery
        {
            get
            {
                // Computed from _name on every read. No change notification is raised for it when
                // Name changes.
                return DeviceHelper.IsBattery(_name);
            }
        }

        public bool IsGateway 
        {
            get
            {
                return DeviceHelper.IsGateway(_name);
            }
        }

        public bool InRange
        {
            get => _inRange;
            set => SetProperty(ref _inRange, value);
        }

        public string MacAddress
        {
            get
            {
                // Converted from Name by BattByteNameHelper on every read.
                return BattByteNameHelper.ToMacAddress(Name);
            }
        }

        public IDevice Device { get; set; }
    }
}
