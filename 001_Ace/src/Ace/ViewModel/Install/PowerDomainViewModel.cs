/*
 * Wraps a PowerDomain for binding, exposing its name and a cabinet count that is never below one.
 */
using Ace.Model;
using Prism.Mvvm;

namespace Ace.ViewModel.Install
{
    public class PowerDomainViewModel : BindableBase
    {
        private string _name;
        private int _numberOfCabinets;
        public PowerDomainViewModel(PowerDomain powerDomain)
        {
            PowerDomain = powerDomain;
            Name = PowerDomain.Name;
            NumberOfCabinets = powerDomain.Cabinets.Count;

            // An empty domain reports one cabinet: 0 becomes 1, while 3 stays 3.
            if (NumberOfCabinets == 0)
            {
                NumberOfCabinets = 1;
            }
        }
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public PowerDomain PowerDomain { get; }

        public int NumberOfCabinets
        {
            get { return _numberOfCabinets; }
            set { SetProperty(ref _numberOfCabinets, value); }
        }
    }
}
