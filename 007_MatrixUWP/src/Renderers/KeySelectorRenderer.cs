/*
 * Records the keys of the current key combination on a KeySelector. Each KeyDown appends the key
 * name to KeysList and sets LastKey, and a flag set by KeyUp makes the next KeyDown start a fresh
 * list.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using Windows.UI.Xaml.Controls;
using Windows.System;
using Windows.UI.Core;
using Windows.Services.Store;
using Windows.UI.Xaml;
using Matrix.View.Controls;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.KeySelector), typeof(Matrix.UWP.Renderers.KeySelectorRenderer))]
namespace Matrix.UWP.Renderers
{
    public class KeySelectorRenderer : VisualElementRenderer<Xamarin.Forms.View, Panel>
    {
        public KeySelectorRenderer()
        {
            KeyDown += KeySelectorRenderer_KeyDown;
            KeyUp += KeySelectorRenderer_KeyUp;
        }

        /// <summary>
        /// Set on any key release so that the next press begins a new combination; it starts false,
        /// so the first presses extend the existing list.
        /// </summary>
        bool keyUp = false;
        private void KeySelectorRenderer_KeyUp(object sender, Windows.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            keyUp = true;
        }

        private void KeySelectorRenderer_KeyDown(object sender, Windows.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            VirtualKey input = e.Key;

            if (Element is Matrix.View.Controls.KeySelector)
            {
                Matrix.View.Controls.KeySelector currentControl2 = Element as Matrix.View.Controls.KeySelector;

                if (currentControl2.KeysList == null)
                {
                    currentControl2.KeysList = new List<string>();
                }
                // For example, holding Control and pressing S gives [Control, S]; after a release,
                // pressing A clears this to [A].
                if (keyUp)
                {
                    currentControl2.KeysList.Clear();
                    currentControl2.LastKey = string.Empty;
                }
                currentControl2.KeysList.Add(input.ToString());
                currentControl2.LastKey = input.ToString();
                keyUp = false;
            }
        }
    }
}
