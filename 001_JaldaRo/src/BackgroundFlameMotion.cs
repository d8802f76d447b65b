/*
 * A pixel-shader effect that makes a flame background drift. One frozen shader is loaded once and
 * shared by every instance. Each instance feeds its Input brush to sampler 0. Callers call SetTime
 * with elapsed seconds, which turns time into four small offsets and writes them to shader
 * constant register 0.
 */
using System.Windows;

namespace JaldaRo;

internal sealed class BackgroundFlameMotion : System.Windows.Media.Effects.ShaderEffect
{
    public static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty(nameof(Input), typeof(BackgroundFlameMotion), 0);
    /// <summary>
    /// Motion stays private and reaches register c0 through PixelShaderConstantCallback(0). Its X,
    /// Y, Z and W components carry the four offsets SetTime computes.
    /// </summary>
    private static readonly DependencyProperty MotionProperty = DependencyProperty.Register("Motion", typeof(System.Windows.Media.Media3D.Point4D), typeof(BackgroundFlameMotion), new UIPropertyMetadata(new System.Windows.Media.Media3D.Point4D(), PixelShaderConstantCallback(0)));
    private static readonly System.Windows.Media.Effects.PixelShader Shader = LoadShader();
    public System.Windows.Media.Brush Input { get => (System.Windows.Media.Brush)GetValue(InputProperty); set => SetValue(InputProperty, value); }
    /// <summary>
    /// UpdateShaderValue pushes the current sampler and constant values to the shader, so the
    /// effect has valid inputs before the first SetTime call.
    /// </summary>
    public BackgroundFlameMotion() { PixelShader = Shader; UpdateShaderValue(InputProperty); UpdateShaderValue(MotionProperty); }
    public void SetTime(double seconds)
    {
        // There are two phases, with periods of 2.05 s and 2.6 s. At seconds = 0 both phases are
        // 0, so X is 0 while W is 0.03·sin 1.7.
        var outer = Math.Tau * seconds / 2.05;
        var inner = Math.Tau * seconds / 2.6;
        SetValue(MotionProperty, new System.Windows.Media.Media3D.Point4D(0.014 * Math.Sin(outer) + 0.0035 * Math.Sin(outer * 2.6), 0.027 * Math.Sin(outer + 0.9), 0.02 * Math.Sin(inner + 0.6) + 0.0035 * Math.Sin(inner * 2.2), 0.03 * Math.Sin(inner + 1.7)));
    }
    private static System.Windows.Media.Effects.PixelShader LoadShader()
    {
        var shader = new System.Windows.Media.Effects.PixelShader { UriSource = new Uri("pack://application:,,,/JaldaRo;component/Art/BackgroundFlameMotion.ps"), ShaderRenderMode = System.Windows.Media.Effects.ShaderRenderMode.Auto };
        // Freezing makes the single static shader shareable across every instance and thread.
        shader.Freeze();
        return shader;
    }
}
