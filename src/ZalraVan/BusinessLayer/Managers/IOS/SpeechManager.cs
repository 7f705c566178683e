/*
 * Speaks text aloud through the iOS speech synthesizer in an Australian English voice, using
 * either the caller's volume and pitch or fixed defaults.
 */
using AVFoundation;

namespace ZalraVan.BusinessLayer.Managers.IOS
{
    public class SpeechManager
    {
        public static void Speak(string text, float volume, float pitch)
        {
            var synthesizer = new AVSpeechSynthesizer();
 
            // A new synthesizer is made on each call, and the speaking rate is a quarter of the
            // platform's maximum speech rate.
            var speechUtterance = new AVSpeechUtterance (text) 
            {
                Rate = AVSpeechUtterance.MaximumSpeechRate/4,
                Voice = AVSpeechSynthesisVoice.FromLanguage ("en-AU"),
                Volume = volume,
                PitchMultiplier = pitch
            };
 
            synthesizer.SpeakUtterance(speechUtterance);
        }

        public static void Speak(string text)
        {
            Speak(text, 0.8f, 1.5f);
        }
    }
}
