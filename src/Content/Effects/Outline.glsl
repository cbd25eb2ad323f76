// Draws the vertex colour on transparent texels that have an opaque neighbour OutlineSize away.
uniform vec4 ps_uniforms_vec4[1];
#define OutlineSize ps_uniforms_vec4[0].xy
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;

void main()
{
	vec2 uv = vTexCoord0.xy;
	float n = max(max(texture2D(ps_s0, uv + vec2(OutlineSize.x, 0.0)).a, texture2D(ps_s0, uv - vec2(OutlineSize.x, 0.0)).a),
	              max(texture2D(ps_s0, uv + vec2(0.0, OutlineSize.y)).a, texture2D(ps_s0, uv - vec2(0.0, OutlineSize.y)).a));
	if (texture2D(ps_s0, uv).a > 0.0 || n <= 0.0)
		gl_FragColor = vec4(0.0);
	else
		gl_FragColor = vFrontColor;
}
