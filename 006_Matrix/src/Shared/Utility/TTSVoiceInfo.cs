/*
 * Plain data record for one voice: brand, name, gender, age, language and quality as text, an
 * identifier and a downloaded flag.
 */
using Matrix.Shared.Enums;

namespace Matrix.Shared.Utility
{
	public class TTSVoiceInfo
	{
		public TTSBrandsEnum Brand { get; set; }

		public string VoiceName { get; set; }

		public string VoiceGender { get; set; }

		public string VoiceAge { get; set; }

		public string VoiceLanguage { get; set; }

		public string VoiceQuality { get; set; }

		public string VoiceID { get; set; }

		public bool Downloaded { get; set; }
	}
}
