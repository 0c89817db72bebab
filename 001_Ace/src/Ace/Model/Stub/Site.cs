/*
 * Builds a test site containing one in-progress power domain with one cabinet.
 */
using System;
using System.Collections.Generic;
using Ace.Common;

namespace Ace.Model.Stub
{
    public class Site : Model.Site
    {
        public Site()
        {
            // The name embeds the current date and time in the culture's "g" format, so two sites
            // created within the same minute share a name.
            Name = string.Format("TestSite_{0:g}", DateTime.Now);
            PowerDomains = new List<Model.PowerDomain>()
            {
                new PowerDomain("0217", "BE2E")
                {
                    Status=PowerDomainStatusTypes.InProgress,
                    Cabinets =   new List<Model.Cabinet>()
                    {
                        new Cabinet
                        {
                            // The layout describes 2 × 4 = 8 battery positions, but only five
                            // batteries are listed.
                            Shelves=2,
                            BatteriesPerShelf=4,
                            Strings=2,
                            BatteriesPerString=4,
                            Batteries=new List<Model.Battery>(){
                                new Battery("0160", 1, 1, 1, 1),
                                new Battery("0039", 1, 2, 1, 2),
                                new Battery("0486", 1, 3, 1, 3),
                                new Battery("0487", 1, 4, 1, 4),
                                new Battery("0488", 2, 1, 2, 1)
                            }
                        }
                    }
                } 
            };
        }
    }
}
