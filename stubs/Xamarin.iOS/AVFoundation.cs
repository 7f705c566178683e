// Stand-in for Xamarin.iOS AVFoundation speech: utterances are accepted and not spoken.
using Foundation;

namespace AVFoundation
{
	public class AVSpeechSynthesisVoice : NSObject
	{
		public static AVSpeechSynthesisVoice FromLanguage(string language) => new AVSpeechSynthesisVoice();
	}

	public class AVSpeechUtterance : NSObject
	{
		public const float MaximumSpeechRate = 1.0f;

		public AVSpeechUtterance(string speechString) { }
		public float Rate { get; set; } = 0.5f;
		public float PitchMultiplier { get; set; } = 1;
		public float Volume { get; set; } = 1;
		public AVSpeechSynthesisVoice Voice { get; set; }
	}

	public class AVSpeechSynthesizer : NSObject
	{
		/// <summary>
		/// Speaks nothing and returns at once, unlike iOS, which speaks the utterance aloud.
		/// </summary>
		public void SpeakUtterance(AVSpeechUtterance utterance) { }
	}
}
