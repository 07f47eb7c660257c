attribute vec4 iPosition;
attribute vec3 iNormal;
attribute vec2 iTexCoord;
uniform mat4 TransformMatrix;
uniform mat4 ViewPortMatrix;
uniform mat4 LocalMatrix;
uniform vec3 TexTrans;
uniform vec3 OverTrans;
varying vec2 vTex;
varying vec2 vOver;
varying float vOverOn;
varying float vLight;
void main()
{
    mat4 m = TransformMatrix * LocalMatrix;
    vLight = -normalize((m * vec4(iNormal, 0.0)).xyz).z;
    vTex = TexTrans.xy + TexTrans.z * iTexCoord;
    vOver = OverTrans.xy + OverTrans.z * iTexCoord;
    vOverOn = OverTrans.x < 0.0 ? 0.0 : 1.0;
    gl_Position = ViewPortMatrix * (m * iPosition);
}
