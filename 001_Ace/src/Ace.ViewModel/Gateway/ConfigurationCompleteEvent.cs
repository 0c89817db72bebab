/*
 * Prism event whose payload pairs a bool flag with a list of batteries.
 */
using System;
using System.Collections.Generic;
using Ace.Model;
using Prism.Events;

namespace Ace.ViewModel.Gateway
{
    using Battery = Ace.Model.Battery;
    public class ConfigurationCompleteEvent : PubSubEvent<Tuple<bool, List<Battery>>> { }
}
