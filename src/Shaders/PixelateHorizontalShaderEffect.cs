/*
 * Wraps the compiled pixel shader at /Shaders/PixelateHorizontalEffect.ps as a WPF effect. Its
 * sampled image is bound to sampler register 0, and a single numeric parameter, PixelSize, is
 * bound to constant register 0. Changing either dependency property sends the new value to the
 * shader through the callbacks registered below.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
namespace SlideImageShow.Shaders
{
    public class PixelateHorizontalShaderEffect : ShaderEffect
    {
        // ---------- ShaderEffect dependency properties for Pixelate ----------
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PixelateHorizontalShaderEffect), 0);
        /// <summary>
        /// The default is 10.0, and PixelShaderConstantCallback(0) copies each changed value into
        /// constant register c0, so the shader must read its size from that register.
        /// </summary>
        public static readonly DependencyProperty PixelSizeProperty =
            DependencyProperty.Register("PixelSize", typeof(double), typeof(PixelateHorizontalShaderEffect),
                new UIPropertyMetadata(10.0, PixelShaderConstantCallback(0)));

        // ---------- Constructor ----------
        public PixelateHorizontalShaderEffect()
        {
            Uri shaderUri = new Uri("/Shaders/PixelateHorizontalEffect.ps", UriKind.Relative);
            base.PixelShader = new PixelShader { UriSource = shaderUri };
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(PixelSizeProperty);
        }

        // ---------- Input brush ----------
        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }
        // ---------- Pixel size ----------
        public double PixelSize
        {
            get => (double)GetValue(PixelSizeProperty);
            set => SetValue(PixelSizeProperty, value);
        }
    }
}
