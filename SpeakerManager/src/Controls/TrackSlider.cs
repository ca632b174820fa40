/*
 * Support code for TrackSlider. Helpers decide how far up the visual tree directional (XY) focus
 * navigation may search for a given input device. An automation peer presents TrackSlider to
 * assistive technology as a standard slider.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace SpeakerManager.Controls
{
    internal static class XYFocusHelpers
    {
        internal static bool IsAllowedXYNavigationMode(this InputElement visual, KeyDeviceType? keyDeviceType)
        {
            return IsAllowedXYNavigationMode(XYFocus.GetNavigationModes(visual), keyDeviceType);
        }

        /// <summary>
        /// A null device type accepts any mode except None. A known device needs its own flag, and
        /// any other device type throws ArgumentOutOfRangeException.
        /// </summary>
        private static bool IsAllowedXYNavigationMode(XYFocusNavigationModes modes, KeyDeviceType? keyDeviceType)
        {
            bool result;
            if (keyDeviceType.HasValue)
            {
                switch (keyDeviceType.GetValueOrDefault())
                {
                    case KeyDeviceType.Keyboard: result = modes.HasFlag(XYFocusNavigationModes.Keyboard); break;
                    case KeyDeviceType.Gamepad: result = modes.HasFlag(XYFocusNavigationModes.Gamepad); break;
                    case KeyDeviceType.Remote: result = modes.HasFlag(XYFocusNavigationModes.Remote); break;
                    default: throw new ArgumentOutOfRangeException(nameof(keyDeviceType), keyDeviceType, null);
                }
            }
            else
            {
                result = modes != XYFocusNavigationModes.Disabled;
            }

            return result;
        }

        /// <summary>
        /// Climbs the ancestors while each one allows XY navigation for the device, and returns the
        /// highest one reached before the first that does not. If the parent disallows it, the
        /// element itself is the root.
        /// </summary>
        internal static InputElement FindXYSearchRoot(this InputElement visual, KeyDeviceType? keyDeviceType)
        {
            var searchRoot = visual;
            var next = visual.FindAncestorOfType<InputElement>();
            while (next != null && IsAllowedXYNavigationMode(next, keyDeviceType))
            {
                searchRoot = next;
                next = searchRoot.FindAncestorOfType<InputElement>();
            }
            return searchRoot;
        }
    }
    /// <summary>
    /// Range and value come from RangeBaseAutomationPeer; only the class name and control type are
    /// set here.
    /// </summary>
    public class SliderAutomationPeer : RangeBaseAutomationPeer
    {
        public SliderAutomationPeer(TrackSlider owner)
            : base(owner)
        { }

        protected override string GetClassNameCore()
        {
            return "Slider";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Slider;
        }
    }
}
