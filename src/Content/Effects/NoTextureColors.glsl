// Draws the exact vertex colour wherever the texture is not transparent (used for picking and outline masks).
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	if (texture2D(ps_s0, vTexCoord0.xy).a < 0.001)
		discard;
	gl_FragColor = vFrontColor;
}
