/*
 * Holds one home-screen list entry. Most properties raise ReactiveUI change notifications so that
 * bound views update, while ListViewType and NavigateToList are plain properties set by the home
 * list.
 */
using System;
using System.Collections.Generic;
using Velledex.DeltaVMobile.Custom;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels.HomePage
{
    public class HomeViewModel : ReactiveObject
    {
        private string _listId;
        
        private string _listName;
        
        private string _listTagName;
        
        private List<StatusCount> _statusCounts;
        
        /// <summary>
        /// Icon and overlay paths start as empty strings, not null, until the home list assigns
        /// them.
        /// </summary>
        private string _iconPath = string.Empty;
        
        private string _overlayPath = string.Empty;
        
        private string _listTitle;

        public HomeViewModel()
        {
            // Starts empty, so lookups over the counts work on an entry built without any counts.
            StatusCounts = new List<StatusCount>();
        }

        /// <summary>
        /// Set to "Watch" or "Alarm" by the home list, and read by its switch filter.
        /// </summary>
        public string ListViewType { get; set; }

        public string IconPath
        {
            get => _iconPath;
            set => this.RaiseAndSetIfChanged(ref _iconPath, value);
        }

        public string OverlayPath
        {
            get => _overlayPath;
            set=> this.RaiseAndSetIfChanged(ref _overlayPath, value);
        }

        public string ListId
        {
            get => _listId;

            set => this.RaiseAndSetIfChanged(ref _listId, value);
        }

        public string ListName
        {
            get => _listName;
            
            set => this.RaiseAndSetIfChanged(ref _listName, value);
        }

        public string ListTagName
        {
            get => _listTagName;
            
            set => this.RaiseAndSetIfChanged(ref _listTagName, value);
        }

        public List<StatusCount> StatusCounts
        {
            get => _statusCounts;

            set => this.RaiseAndSetIfChanged(ref _statusCounts, value);
        }

        /// <summary>
        /// Stays null unless the home list assigns it for a watch or alarm entry.
        /// </summary>
        public Action NavigateToList { get; set; }

        public string ListTitle
        {
            get => _listTitle;
            set => this.RaiseAndSetIfChanged(ref _listTitle, value);
        }
    }
}
