/*
 * Describes one entry in a preferences list: its label, a Type telling what kind of link it is,
 * the data for that link and a list title. Each setter notifies on change.
 */
using System;
using Headspring;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class PreferencesLinkModel : ReactiveObject
    {
        private string _linkName;
        public string LinkName
        {
            get => _linkName;
            set => this.RaiseAndSetIfChanged(ref _linkName, value);
        }

        private Type _linkType;
        /// <summary>
        /// PreferencesViewModel sets this to typeof(Uri) with a Uri in LinkData, or to a view-model
        /// type with LinkData left null.
        /// </summary>
        public Type LinkType
        {
            get => _linkType;
            set => this.RaiseAndSetIfChanged(ref _linkType, value);
        }

        private object _linkData;
        public object LinkData
        {
            get => _linkData;
            set => this.RaiseAndSetIfChanged(ref _linkData, value);
        }

        private string _listTitle;
        public string ListTitle
        {
            get => _listTitle;
            set => this.RaiseAndSetIfChanged(ref _listTitle, value);
        }
    }
}
