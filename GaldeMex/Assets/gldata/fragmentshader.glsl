#ifdef GL_ES
precision mediump float;
#endif
uniform sampler2D sTexture;
uniform sampler2D oTexture;
uniform float Luminosity;
uniform float Alpha;
uniform vec4 ForceColor;
varying vec2 vTex;
varying vec2 vOver;
varying float vOverOn;
varying float vLight;
void main()
{
    if (Luminosity <= 0.0)
    {
        gl_FragColor = ForceColor;
        return;
    }
    vec3 c = texture2D(sTexture, vTex).rgb;
    if (vOverOn > 0.5)
    {
        vec4 o = texture2D(oTexture, vOver) * Alpha;
        c = c * (1.0 - o.a) + o.rgb;
    }
    gl_FragColor = vec4(c * clamp(Luminosity * (0.3 + 0.7 * vLight), 0.0, 1.0), 1.0);
}
