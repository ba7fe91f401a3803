/*
 * Applies the compiled pixel shader from /Shaders/PixelateVerticalEffect.ps to the element it is
 * attached to, passing the rendered image through sampler register 0 and PixelSize through
 * constant register 0.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SlideImageShow.Shaders
{
    public class PixelateVerticalShaderEffect : ShaderEffect
    {
        // ---------- ShaderEffect dependency properties for Pixelate ----------
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(PixelateVerticalShaderEffect), 0);
        public static readonly DependencyProperty PixelSizeProperty =
            DependencyProperty.Register("PixelSize", typeof(double), typeof(PixelateVerticalShaderEffect),
                new UIPropertyMetadata(10.0, PixelShaderConstantCallback(0)));

        // ---------- Constructor ----------
        public PixelateVerticalShaderEffect()
        {
            // The relative URI is resolved against the application, so the compiled .ps file has
            // to be packaged as a resource at this exact path or the shader cannot be loaded.
            Uri shaderUri = new Uri("/Shaders/PixelateVerticalEffect.ps", UriKind.Relative);
            base.PixelShader = new PixelShader { UriSource = shaderUri };
            UpdateShaderValue(InputProperty);
            UpdateShaderValue(PixelSizeProperty);
        }

        // ---------- Input brush ----------
        public Brush Input
        {
            // If never set, the property keeps the implicit input that
            // RegisterPixelShaderSamplerProperty provides, which is the element's own rendering.
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }
        public double PixelSize
        {
            get => (double)GetValue(PixelSizeProperty);
            set => SetValue(PixelSizeProperty, value);
        }
    }
}
