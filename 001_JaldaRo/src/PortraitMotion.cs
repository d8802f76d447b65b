/*
 * Wraps a compiled pixel shader as a WPF effect that animates a portrait. Sampler 0 is the
 * element's own image, samplers 1 and 2 are two frozen wind-field textures loaded from the
 * assembly, and constants 0 and 1 carry Motion and Blink. The caller drives the animation by
 * calling SetTime with a running time in seconds, which derives both constants from a 12-second
 * loop.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace JaldaRo;

/// <summary>
/// 立绘动效像素着色器（PortraitMotion.ps）的 WPF 外壳。
///
/// 位移由两张风场贴图逐像素驱动，而不是把整幅图当作刚体用 RenderTransform 移动。
/// </summary>
internal sealed class PortraitMotion : ShaderEffect
{
    private static readonly PixelShader Shader = LoadShader();

    private static readonly DependencyProperty InputProperty = RegisterPixelShaderSamplerProperty("Input", typeof(PortraitMotion), 0);
    private static readonly DependencyProperty WindHorizontalProperty = RegisterPixelShaderSamplerProperty("WindHorizontal", typeof(PortraitMotion), 1, SamplingMode.Bilinear);
    private static readonly DependencyProperty WindVerticalProperty = RegisterPixelShaderSamplerProperty("WindVertical", typeof(PortraitMotion), 2, SamplingMode.Bilinear);
    private static readonly Brush HorizontalField = LoadField("PortraitWindX.png");
    private static readonly Brush VerticalField = LoadField("PortraitWindY.png");
    private static readonly DependencyProperty MotionProperty = DependencyProperty.Register("Motion", typeof(Point4D), typeof(PortraitMotion), new UIPropertyMetadata(default(Point4D), PixelShaderConstantCallback(0)));
    private static readonly DependencyProperty BlinkProperty = DependencyProperty.Register("Blink", typeof(double), typeof(PortraitMotion), new UIPropertyMetadata(0d, PixelShaderConstantCallback(1)));

    /// <summary>
    /// Each UpdateShaderValue pushes the current value into the shader once, because the constant
    /// callbacks only fire on later changes.
    /// </summary>
    public PortraitMotion()
    {
        PixelShader = Shader;
        UpdateShaderValue(InputProperty);
        SetValue(WindHorizontalProperty, HorizontalField);
        SetValue(WindVerticalProperty, VerticalField);
        UpdateShaderValue(WindHorizontalProperty);
        UpdateShaderValue(WindVerticalProperty);
        UpdateShaderValue(MotionProperty);
        UpdateShaderValue(BlinkProperty);
    }

    public Brush Input
    {
        get => (Brush)GetValue(InputProperty);
        set => SetValue(InputProperty, value);
    }

    /// <summary>x、y 为横向与纵向摆动，z 为起伏相位，w 为阵风。</summary>
    public Point4D Motion
    {
        get => (Point4D)GetValue(MotionProperty);
        set => SetValue(MotionProperty, value);
    }

    public double Blink
    {
        get => (double)GetValue(BlinkProperty);
        set => SetValue(BlinkProperty, value);
    }

    public void SetTime(double seconds)
    {
        const double Cycle = 12.0;
        // Everything below repeats every 12 seconds: rad goes round the circle once per cycle and
        // rad2 twice.
        double elapsed = seconds % Cycle;
        double rad = 2 * Math.PI * elapsed / Cycle;
        double rad2 = rad * 2.0;

        // Each component mixes a slow wave with a faster one, and the two weights sum to 1, which
        // keeps x, y and gust within -1..1. heart = (1 - cos)/2 stays in 0..1 and peaks at 3 s and
        // 9 s.
        double x = Math.Sin(rad2) * 0.75 + Math.Sin(rad * 5) * 0.25;
        double y = Math.Sin((rad2) + 1.15) * 0.68 + Math.Sin((rad * 3) - 0.4) * 0.32;
        double heart = (1.0 - Math.Cos(rad2)) / 2.0;
        double gust = Math.Sin(rad2 + 2.65) * 0.76 + Math.Sin((rad * 4) + 0.2) * 0.24;

        Motion = new Point4D(x, y, heart, gust);
        // There are two blinks per cycle, starting at 2.8 s and 7.9 s. Max lets whichever one is
        // active win, and both read 0 outside their window.
        Blink = Math.Max(BlinkAt(elapsed - 2.8), BlinkAt(elapsed - 7.9));
    }

    private static Brush LoadField(string name)
    {
        var brush = new ImageBrush(new BitmapImage(new Uri($"pack://application:,,,/JaldaRo;component/Art/{name}")));
        brush.Stretch = Stretch.Fill;
        // The brush is frozen so that one instance can be shared by every effect.
        brush.Freeze();
        return brush;
    }

    private static double BlinkAt(double elapsed)
    {
        const double Rise = 0.082;

        // The value ramps linearly from 0 to 1 over 0.082 s, holds at 1 until 0.139 s, then falls
        // back to 0 by 0.254 s. Before the start it is negative and clamps to 0. At 0.041 s it is
        // 0.5.
        double openness = elapsed < Rise ? elapsed / Rise : 1.0 - (elapsed - (Rise + 0.057)) / 0.115;
        openness = Math.Clamp(openness, 0.0, 1.0);
        // Smoothstep eases both ends: 0.5 stays 0.5, and 0.25 becomes 0.15625.
        return openness * openness * (3.0 - 2.0 * openness);
    }

    private static PixelShader LoadShader()
    {
        var shader = new PixelShader { UriSource = new Uri("pack://application:,,,/JaldaRo;component/Art/PortraitMotion.ps"), ShaderRenderMode = ShaderRenderMode.Auto };
        shader.Freeze();
        return shader;
    }
}
