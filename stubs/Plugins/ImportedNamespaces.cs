// Stand-in for plug-ins and engine modules that the game only imports (DOTween, I2 Localization, Unity IAP, UI Extensions, Mixpanel, Fingers, ...): each namespace holds one empty placeholder so the `using` resolves.

namespace DG.Tweening
{
    /// <summary>
    /// No DOTween types exist here, so game code can import the namespace but call nothing in it;
    /// each placeholder is internal and static, so the same class name repeated across namespaces
    /// never clashes for callers.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace DG.Tweening.Core
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace I2.Loc
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Purchasing
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Purchasing.Security
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Purchasing.Extension
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace com.skymavis.reference.iap
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.UI.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityStandardAssets.ImageEffects
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Spine.Unity.Examples
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace SkyMavis.AxieMixer
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace SkyMavis.AxieMixer.Serializable
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace AxieMixer.Unity
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Rendering
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Playables
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Audio
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace UnityEngine.Android
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Mixpanel
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace DigitalRubyShared
{
    internal static class NamespacePlaceholder
    {
    }
}
