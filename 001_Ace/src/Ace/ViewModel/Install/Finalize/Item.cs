/*
 * Bindable row of the finalize table, holding a title, a warning flag, an indentation level and a
 * list of warning texts. Setting Title, Warning or Indentation raises change notifications through
 * SetProperty, while Warnings is a plain list with no notifications of its own. TableID gives the
 * indentation levels for site, power domain, cabinet and cabinet component rows.
 */
using System.Collections.Generic;
using Prism.Mvvm;

namespace Ace.ViewModel.Install.Finalize
{
    public class Item : BindableBase
    {
        private bool _warning;
        private string _title;
        private int _indentation;

        public Item()
        {
            // The three-argument constructor chains here, so every Item starts with an empty
            // Warnings list.
            Warnings = new List<string>();
        }

        public Item(string title, bool warning, int indenation) : this()
        {
            Warning = warning;
            Title = title;
            Indentation = indenation;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public bool Warning
        {
            get { return _warning; }
            set
            {
                SetProperty(ref _warning, value);
            }
        }

        public int Indentation
        {
            get { return _indentation; }
            set
            {
                SetProperty(ref _indentation, value);
            }
        }

        public IList<string> Warnings { get; }

        /// <summary>
        /// Levels of the finalize table, used as indentation.
        /// </summary>
        public static class TableID
        {
            public const int Site = 0;
            public const int PowerDomain = 1;
            public const int Cabinet = 2;
            public const int CabinetComponent = 3;
        }
    }
}
