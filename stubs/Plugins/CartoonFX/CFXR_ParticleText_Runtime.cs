// Stand-in for Cartoon FX Remaster's CFXR_ParticleText_Runtime (CartoonFX): no particles, only remembers the last text generated.
using UnityEngine;

namespace CartoonFX
{
    public class CFXR_ParticleText_Runtime : MonoBehaviour
    {
        // Not part of Cartoon FX: the text of the last GenerateText call, for a host to read.
        public string lastGeneratedText;

        public void GenerateText(string message)
        {
            lastGeneratedText = message;
        }
    }
}
