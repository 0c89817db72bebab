/*
 * Holds the bindable state of one grid slot: its shelf and position, its display status, and the
 * error codes gathered for it from the BattByte and the manager. Update turns a model battery's
 * InstallStatus into the slot status and decides whether those codes are kept.
 */
using Ace.Ble.BattByte;
using Ace.Ble.Manager;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using ErrorCode = Ace.Ble.BattByte.ErrorCode;
using ManagerErrorCode = Ace.Ble.Manager.ErrorCode;

namespace Ace.ViewModel.Install
{
    public class InstallBatterySlotViewModel : BindableBase
    {
        private int _shelfNumber;
        private int _positionOnShelf;
        private CabinetBatterySlotStatusTypes _status;

        public InstallBatterySlotViewModel()
        {
            Reset();
        }

        public int ShelfNumber
        {
            get => _shelfNumber;
            set => SetProperty(ref _shelfNumber, value);
        }

        public int PositionOnShelf
        {
            get => _positionOnShelf;
            set => SetProperty(ref _positionOnShelf, value);
        }

        public CabinetBatterySlotStatusTypes Status
        {
            get => _status;
            set
            {
                SetProperty(ref _status, value);
                // InProgress depends on Status, so bindings are told about it whenever Status is
                // set.
                RaisePropertyChanged(nameof(InProgress));
            }
        }

        public bool InProgress => Status == CabinetBatterySlotStatusTypes.InProgress;

        /// <summary>
        /// Reset swaps in new lists instead of clearing them, so a list fetched before Reset keeps
        /// its old codes.
        /// </summary>
        public List<ManagerErrorCode> ManagerErrorCodes { get; private set; }
        public List<ErrorCode> BattByteErrorCodes { get; private set; }

        /// <summary>
        /// The constructor calls this, so both code lists are never null.
        /// </summary>
        public void Reset()
        {
            Status = CabinetBatterySlotStatusTypes.Empty;
            BattByteErrorCodes = new List<ErrorCode>();
            ManagerErrorCodes = new List<ManagerErrorCode>();
        }

        public void Update(Model.Battery battery)
        {
            // Installed clears the codes in place, while InProgress, InstalledWithWarning and
            // Error keep the ones gathered so far. Empty, Previous and Removed reset the slot, and
            // any other value throws.
            switch (battery.InstallStatus)
            {
                case Model.InstallStatus.Empty:
                case Model.InstallStatus.Previous:
                case Model.InstallStatus.Removed:
                    Reset();
                    break;
                case Model.InstallStatus.Installed:
                    ManagerErrorCodes.Clear();
                    BattByteErrorCodes.Clear();
                    Status = CabinetBatterySlotStatusTypes.HasBattery;
                    break;
                case Model.InstallStatus.InProgress:
                    Status = CabinetBatterySlotStatusTypes.InProgress;
                    break;
                case Model.InstallStatus.InstalledWithWarning:
                    Status = CabinetBatterySlotStatusTypes.Warning;
                    break;
                case Model.InstallStatus.Error:
                    Status = CabinetBatterySlotStatusTypes.Error;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
