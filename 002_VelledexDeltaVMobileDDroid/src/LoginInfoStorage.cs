/*
 * Supplies the storage key for login information and returns the stored record, or an empty string
 * when running on a simulator.
 */
using JsonConvert = Newtonsoft.Json.JsonConvert;
namespace Velledex.DeltaVMobile.D.Droid
{
	public class LoginInfoStorage : AndroidSecureStorage
	{
		public string GetSerializedDictionary()
		{
			if (!IsSimulator())
			{
				return GetRecordValue();
			}
			else
			{
				return GetSimulatorValue();
			}
		}

		public override string GetSimulatorValue()
		{
			return "";
		}

		public override string GetKey()
		{
			return "VelledexDeltaVLoginInformation";
		}
	}

}
