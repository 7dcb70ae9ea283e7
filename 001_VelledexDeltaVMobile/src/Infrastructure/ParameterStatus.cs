/*
 * Two-member enumeration of parameter status, Bad and Good, each with an integer value, display
 * name and image name, where Good's image name is empty. FromDisplayName matches by substring in
 * either direction and returns the first hit in GetAll order, or null.
 */
using System.Linq;
using Headspring;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class ParameterStatus : Enumeration<ParameterStatus, int>
    {
        public static readonly ParameterStatus Bad = new ParameterStatus(1, "Bad", "abnormal_sign");
        public static readonly ParameterStatus Good = new ParameterStatus(2, "Good", "");
        private string imgName { get; set; }

        public ParameterStatus(int value, string displayName, string imgName) : base(value, displayName)
        {
            this.imgName = imgName;
        }

        public string GetImageName()
        {
            return imgName;
        }

        public static ParameterStatus FromDisplayName(string displayName) =>
            GetAll().FirstOrDefault(x => x.DisplayName.Contains(displayName) || displayName.Contains(x.DisplayName));
    }
}
