#!/usr/bin/env python3
# Packs each pixel shader (<name>.glsl) into <name>.mgfx: the OpenGL effect format (MGFX version 10) that
# MonoGame 3.8.3's Effect(GraphicsDevice, byte[]) reads. One technique with one pass and no vertex shader,
# so SpriteBatch's own vertex shader stays in use. Float parameters go into one constant buffer.
import struct, sys, zlib
from pathlib import Path

def string(s):
    b = s.encode(); n = len(b); out = bytearray()
    while True:
        out.append((n & 0x7F) | (0x80 if n > 0x7F else 0)); n >>= 7
        if not n: break
    return bytes(out) + b

def effect(name, glsl, floats):  # floats: [(param name, columns)], packed one vec4 each
    params = [(3, 7, 'Texture', 0, 0, [])] + [(1 if c > 1 else 0, 3, n, 1, c, [0.0] * c) for n, c in floats]
    out = bytearray()
    cbuffers = 1 if floats else 0
    out += struct.pack('<i', cbuffers)
    if floats:
        out += string('ps_uniforms_vec4') + struct.pack('<h', 16 * len(floats)) + struct.pack('<i', len(floats))
        for i in range(len(floats)):
            out += struct.pack('<iH', i + 1, 16 * i)
    code = glsl.encode()
    out += struct.pack('<i', 1)  # one shader: the pixel shader
    out += b'\x00' + struct.pack('<i', len(code)) + code
    out += b'\x01' + b'\x00\x00\x00' + b'\x00' + string('ps_s0') + b'\x00'  # sampler2D, slots 0, no state, parameter 0
    out += bytes([cbuffers]) + (b'\x00' if floats else b'') + b'\x00'  # cbuffer indices, no attributes
    out += struct.pack('<i', len(params))
    for cls, typ, pname, rows, cols, data in params:
        out += bytes([cls, typ]) + string(pname) + string('') + struct.pack('<i', 0) + bytes([rows, cols])
        out += struct.pack('<ii', 0, 0) + b''.join(struct.pack('<f', f) for f in data)
    out += struct.pack('<i', 1) + string(name) + struct.pack('<i', 0)  # technique
    out += struct.pack('<i', 1) + string('') + struct.pack('<i', 0) + struct.pack('<ii', -1, 0) + b'\x00\x00\x00'
    key = zlib.crc32(bytes(out)) - (1 << 31)
    return b'MGFX' + bytes([10, 0]) + struct.pack('<i', key) + bytes(out) + b'MGFX'

here = Path(__file__).parent
for name, floats in [('AlphaTest', []), ('NoTextureColors', []), ('Outline', [('OutlineSize', 2)])]:
    (here / (name + '.mgfx')).write_bytes(effect(name, (here / (name + '.glsl')).read_text(), floats))
