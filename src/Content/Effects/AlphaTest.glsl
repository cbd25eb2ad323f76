// Draws the texture tinted by the vertex colour and discards transparent texels, so they write no depth or stencil.
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
	if (c.a < 0.001)
		discard;
	gl_FragColor = c;
}
