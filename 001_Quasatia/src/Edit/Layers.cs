/*
 * Builds a draggable "Layers" window of on/off options for the editor's display settings.
 * InitializeComponent reads the editor's current state to preset each option and wires each
 * option's Changed event to its own handler. The layer options edit the Editor.HideLayers bit
 * flags, where a selected option means the layer is shown. The other options set lighting, the
 * lightmap overlay, post-processing and camera parallax.
 */
using System;
using Nuclex.UserInterface;
using Nuclex.UserInterface.Controls;
using Nuclex.UserInterface.Controls.Desktop;
using Nuclex.UserInterface.Input;

namespace Quasatia.Edit {
    public class Layers : WindowControl {
        OptionControl horizon3Option, horizon2Option, horizon1Option, backgroundOption, gameOption, foregroundOption, fullbrightOption, parallaxOption, lightingOption, lightoverlayOption, postProcessingOption;

        Editor       Editor       = null;

        /// <summary>
        /// Options sit on two rows, y 40 and y 60, with x given as a fraction of the 600-wide
        /// window, so 0.05 gives 30 px. A layer option starts selected when its HideLayers bit is
        /// clear, while NoLighting starts selected when lighting is off.
        /// </summary>
        public void InitializeComponent() {
            this.horizon3Option = new OptionControl();
            this.horizon3Option.Bounds = new UniRectangle(new UniScalar(0.05f, 0.0f), 40, 50, 16);
            this.horizon3Option.Text = "Horizon3";
            this.horizon3Option.Selected = !((Editor.HideLayers & Layer.HORIZON3) == Layer.HORIZON3);
            this.horizon3Option.Changed += new EventHandler(Horizon3Change);

            this.horizon2Option = new OptionControl();
            this.horizon2Option.Bounds = new UniRectangle(new UniScalar(0.2f, 0.0f), 40, 50, 16);
            this.horizon2Option.Text = "Horizon2";
            this.horizon2Option.Selected = !((Editor.HideLayers & Layer.HORIZON2) == Layer.HORIZON2);
            this.horizon2Option.Changed += new EventHandler(Horizon2Change);

            this.horizon1Option = new OptionControl();
            this.horizon1Option.Bounds = new UniRectangle(new UniScalar(0.35f, 0.0f), 40, 50, 16);
            this.horizon1Option.Text = "Horizon1";
            this.horizon1Option.Selected = !((Editor.HideLayers & Layer.HORIZON1) == Layer.HORIZON1);
            this.horizon1Option.Changed += new EventHandler(Horizon1Change);

            this.backgroundOption = new OptionControl();
            this.backgroundOption.Bounds = new UniRectangle(new UniScalar(0.5f, 0.0f), 40, 50, 16);
            this.backgroundOption.Text = "Background";
            this.backgroundOption.Selected = !((Editor.HideLayers & Layer.BACKGROUND) == Layer.BACKGROUND);
            this.backgroundOption.Changed += new EventHandler(BackgroundChange);

            this.gameOption = new OptionControl();
            this.gameOption.Bounds = new UniRectangle(new UniScalar(0.7f, 0.0f), 40, 50, 16);
            this.gameOption.Text = "Game";
            this.gameOption.Selected = !((Editor.HideLayers & Layer.GAME) == Layer.GAME);
            this.gameOption.Changed += new EventHandler(GameChange);

            this.foregroundOption = new OptionControl();
            this.foregroundOption.Bounds = new UniRectangle(new UniScalar(0.83f, 0.0f), 40, 50, 16);
            this.foregroundOption.Text = "Foreground";
            this.foregroundOption.Selected = !((Editor.HideLayers & Layer.FOREGROUND) == Layer.FOREGROUND);
            this.foregroundOption.Changed += new EventHandler(ForegroundChange);

            this.fullbrightOption = new OptionControl();
            this.fullbrightOption.Bounds = new UniRectangle(new UniScalar(0.83f, 0.0f), 60, 50, 16);
            this.fullbrightOption.Text = "Fullbright";
            this.fullbrightOption.Selected = !((Editor.HideLayers & Layer.FULLBRIGHT) == Layer.FULLBRIGHT);
            this.fullbrightOption.Changed += new EventHandler(FullbrightChange);

            this.lightingOption = new OptionControl();
            this.lightingOption.Bounds = new UniRectangle(new UniScalar(0.2f, 0.0f), 60, 50, 16);
            this.lightingOption.Text = "NoLighting";
            this.lightingOption.Selected = Editor.NoLighting;
            this.lightingOption.Changed += new EventHandler(LightingChange);

            this.lightoverlayOption = new OptionControl();
            this.lightoverlayOption.Bounds = new UniRectangle(new UniScalar(0.37f, 0.0f), 60, 50, 16);
            this.lightoverlayOption.Text = "LightOverlay";
            this.lightoverlayOption.Selected = Editor.OverlayLayer_Lightmap;
            this.lightoverlayOption.Changed += new EventHandler(LightmapOverlayChange);

            this.postProcessingOption = new OptionControl();
            this.postProcessingOption.Bounds = new UniRectangle(new UniScalar(0.6f, 0.0f), 60, 60, 16);
            this.postProcessingOption.Text = "PostProcessing";
            this.postProcessingOption.Selected = Editor.ScreenManager.ScreenEffects.Visible;
            this.postProcessingOption.Changed += new EventHandler(postProcessingChange);

            this.parallaxOption = new OptionControl();
            this.parallaxOption.Bounds = new UniRectangle(new UniScalar(0.05f, 0.0f), 60, 50, 16);
            this.parallaxOption.Text = "Parallax";
            this.parallaxOption.Selected = !Editor.Camera.NoParallax;
            this.parallaxOption.Changed += new EventHandler(ParallaxChange);

            // Apply all the settings
            this.Bounds = new UniRectangle(320, 0, 600, 90);
            this.Title = "Layers";
            this.EnableDragging = true;
            Children.Add(this.horizon3Option);
            Children.Add(this.horizon2Option);
            Children.Add(this.horizon1Option);
            Children.Add(this.backgroundOption);
            Children.Add(this.gameOption);
            Children.Add(this.fullbrightOption);
            Children.Add(this.foregroundOption);
            Children.Add(this.parallaxOption);
            Children.Add(this.lightingOption);
            Children.Add(this.lightoverlayOption);
            Children.Add(this.postProcessingOption);
        }

        public Layers(Editor Editor) : base() {
            // This is assigned before InitializeComponent because that method reads the initial
            // state of every option from the editor.
            this.Editor = Editor;
            InitializeComponent();
        }

        void Horizon3Change(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            // Selecting flips the layer's hide bit with XOR, so a hidden layer becomes shown.
            // Deselecting sets the bit, which hides the layer.
            if (Option.Selected) Editor.HideLayers ^= Layer.HORIZON3;
            else Editor.HideLayers |= Layer.HORIZON3;
        }

        void Horizon2Change(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            if (Option.Selected) Editor.HideLayers ^= Layer.HORIZON2;
            else Editor.HideLayers |= Layer.HORIZON2;
        }

        void Horizon1Change(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            if (Option.Selected) Editor.HideLayers ^= Layer.HORIZON1;
            else Editor.HideLayers |= Layer.HORIZON1;
        }

        void BackgroundChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            if (Option.Selected) Editor.HideLayers ^= Layer.BACKGROUND;
            else Editor.HideLayers |= Layer.BACKGROUND;
        }

        void LightingChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;

            // The option is labelled NoLighting, so selecting it turns lighting off.
            Editor.NoLighting = (Option.Selected);
        }

        void GameChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            if (Option.Selected) Editor.HideLayers ^= Layer.GAME;
            else Editor.HideLayers |= Layer.GAME;
        }

        void LightmapOverlayChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            Editor.OverlayLayer_Lightmap = (Option.Selected);
        }

        void ForegroundChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            if (Option.Selected) Editor.HideLayers ^= Layer.FOREGROUND;
            else Editor.HideLayers |= Layer.FOREGROUND;
        }

        void FullbrightChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            if (Option.Selected) Editor.HideLayers ^= Layer.FULLBRIGHT;
            else Editor.HideLayers |= Layer.FULLBRIGHT;
        }

        void postProcessingChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;

            // Visibility is flipped on every change event, and the option's Selected state is not
            // read.
            Editor.ScreenManager.ScreenEffects.Visible = !Editor.ScreenManager.ScreenEffects.Visible;
        }

        void ParallaxChange(object sender, EventArgs arguments) {
            var Option = (OptionControl)sender;
            // This is inverted: selecting the Parallax option clears NoParallax.
            Editor.Camera.NoParallax = !(Option.Selected);
        }
    }
}
