/*
 * Holds the texts for one alarm row: alarm and module descriptions, tag name and primary alarm. It
 * also gives one display text that prefers the alarm description.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using ReactiveUI;
using Realms;

namespace Velledex.DeltaVMobile.ViewModels.HomePage
{
    [DefaultRegistration]
    public class AlarmListItemViewModel : ReactiveObject
    {
        
        public string AlarmDescription { get; set; }
        public string ModuleDescription { get; set; }

        public string ModuleTagName { get; set; }

        public string PrimaryAlarm { get; set; }

        /// <summary>
        /// When AlarmDescription is null or empty this returns ModuleDescription, so a row without
        /// alarm text still shows its module.
        /// </summary>
        public string AlarmOrModuleDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(AlarmDescription))
                    return AlarmDescription;
                else
                    return ModuleDescription;
            }
        }
    }
}
