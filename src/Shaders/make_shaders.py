#!/usr/bin/env python3
"""Assembliert die drei Pixelate-Shader (ps_2_0) aus ihren .fx-Quellen von Hand
und schreibt die .ps-Dateien neben dieses Skript. Auf Linux gibt es keinen
HLSL-Compiler (fxc); jeder Lauf schreibt dieselben Bytes.
Aufruf: python3 make_shaders.py"""
import os
import struct

# Registertypen (D3D9)
TEMP, CONST, TEX, COLOROUT, SAMPLER = 0, 2, 3, 8, 10
MASK = {"x": 0x1, "y": 0x2, "xy": 0x3, "xyzw": 0xF}
SWIZZLE = {"xyzw": 0xE4, "x": 0x00, "y": 0x55, "z": 0xAA}
# Opcodes
MOV, ADD, MUL, RCP, MAX, FRC, DCL, TEXLD, DEF = 0x01, 0x02, 0x05, 0x06, 0x0B, 0x13, 0x1F, 0x42, 0x51


def reg(typ, num):
    return 0x80000000 | (typ & 7) << 28 | (typ >> 3) << 11 | num


def dst(typ, num, mask="xyzw"):
    return reg(typ, num) | MASK[mask] << 16


def src(typ, num, swizzle="xyzw", negate=False):
    return reg(typ, num) | SWIZZLE[swizzle] << 16 | (0x1 << 24 if negate else 0)


def op(code, *params):
    return [code | len(params) << 24, *params]


def flt(value):
    return struct.unpack("<I", struct.pack("<f", value))[0]


def shader(snap, keep):
    """snap: Achsen, die auf die Blockmitte gerastert werden; keep: Achse, die bleibt (oder None)."""
    t = [0xFFFF0200]                                                     # ps_2_0
    t += op(DCL, 0x80000000, dst(TEX, 0, "xy"))                          # dcl t0.xy
    t += op(DCL, 0x90000000, dst(SAMPLER, 0))                            # dcl_2d s0
    t += op(DEF, dst(CONST, 1), flt(1), flt(0.001), flt(0.5), flt(0))    # def c1, 1, 0.001, 0.5, 0
    t += op(MAX, dst(TEMP, 0, "x"), src(CONST, 0, "x"), src(CONST, 1, "x"))  # max r0.x, c0.x, c1.x
    t += op(MUL, dst(TEMP, 0, "x"), src(TEMP, 0, "x"), src(CONST, 1, "y"))   # mul r0.x, r0.x, c1.y  (block)
    t += op(RCP, dst(TEMP, 1, "x"), src(TEMP, 0, "x"))                       # rcp r1.x, r0.x
    t += op(MUL, dst(TEMP, 2, snap), src(TEX, 0), src(TEMP, 1, "x"))        # mul r2, t0, r1.x  (uv / block)
    t += op(FRC, dst(TEMP, 3, snap), src(TEMP, 2))                           # frc r3, r2
    t += op(ADD, dst(TEMP, 2, snap), src(TEMP, 2), src(TEMP, 3, negate=True))  # add r2, r2, -r3  (floor)
    t += op(ADD, dst(TEMP, 2, snap), src(TEMP, 2), src(CONST, 1, "z"))       # add r2, r2, c1.z  (+ 0.5)
    t += op(MUL, dst(TEMP, 2, snap), src(TEMP, 2), src(TEMP, 0, "x"))        # mul r2, r2, r0.x  (* block)
    if keep:
        t += op(MOV, dst(TEMP, 2, keep), src(TEX, 0))                        # mov r2.keep, t0
    t += op(TEXLD, dst(TEMP, 0), src(TEMP, 2), src(SAMPLER, 0))              # texld r0, r2, s0
    t += op(MOV, dst(COLOROUT, 0), src(TEMP, 0))                             # mov oC0, r0
    t += [0x0000FFFF]                                                    # Ende
    return struct.pack("<%dI" % len(t), *t)


if __name__ == "__main__":
    here = os.path.dirname(os.path.abspath(__file__))
    for name, snap, keep in (("PixelateEffect", "xy", None),
                             ("PixelateHorizontalEffect", "x", "y"),
                             ("PixelateVerticalEffect", "y", "x")):
        with open(os.path.join(here, name + ".ps"), "wb") as f:
            f.write(shader(snap, keep))
