#!/usr/bin/env python3
"""Writes the sources of the game's placeholder content into a folder (argument 1):
PNG textures, .spritefont fonts, OBJ/MTL models and a Content.mgcb that builds them.

Every texture, font and model is a blank placeholder: plain-colour images, DejaVu Sans
fonts, low-poly solids whose mesh names are the ones the game reads.
Do not run this alone: ./build.sh runs it, builds the .xnb with dotnet-mgcb and copies
them beside this script (Fonts/, Textures/, Models/). Python 3, stdlib only.

Adding a model: add a row to MODELS below: "Name": [(mesh name, shape, size, offset), ...].
  shape  "sphere" (icosphere), "sky" (sphere seen from inside), "octa" (octahedron),
         "box" (cube), "plate" (box turned so its y axis points away from the origin
         along offset), "ring" (torus lying in the xz plane; size = (radius, tube radius)).
  size   a number or (x, y, z): the radius of sphere/sky/octa, the edge of box/plate.
  offset (x, y, z) of the mesh's centre, in world units (planet ~600, UFO orbits 800-1200, player orbit ~1900).
"""
import math, os, struct, sys, zlib

# ---------------------------------------------------------------- helpers for the table
def ring(i, n, r, y=0.0):
    """Point i (1-based) of n evenly spaced on a circle of radius r in the xz plane."""
    a = 2 * math.pi * (i - 1) / n
    return (r * math.cos(a), y, r * math.sin(a))

def spread(i, n, r):
    """Point i (1-based) of n spread evenly over a sphere of radius r (Fibonacci)."""
    y = 1 - 2 * (i - 0.5) / n
    a = (i - 1) * math.pi * (3 - math.sqrt(5))
    s = math.sqrt(1 - y * y)
    return (r * s * math.cos(a), r * y, r * s * math.sin(a))

O = (0, 0, 0)
def one(name, shape, size):
    """A model of one mesh named after the model."""
    return [(name, shape, size, O)]

# ---------------------------------------------------------------- the model table
SKUD = ([("Cell_Seq_%02d" % i, "box", 80, ring(i, 8, 700, 150)) for i in range(1, 9)]
        + [("Cell_Locked_%02d" % i, "box", 80, ring(i, 8, 700, -150)) for i in range(1, 9)])
MODELS = {
    "Planetoide": [("Zolla_%02d" % i, "plate", (420, 30, 420), spread(i, 24, 600)) for i in range(1, 25)]
                  + [("Base", "sphere", 520, O)],
    "Planetoide_mantle": [("Mantle", "sphere", 620, O)],
    "Planetoide_core": [("Core", "sphere", 300, O)],
    "Core_light": [("Light", "sphere", 360, O)],
    # Skud and Skud_unlock share their mesh table (the game indexes both with one table).
    "Skud": SKUD,
    "Skud_unlock": SKUD,
    "Skud_state": [("State", "sphere", 700, O)],
    "Barriera": [("Barriera_%02d" % i, "plate", (380, 15, 190), ring(i, 6, 780)) for i in range(1, 7)],
    "Barriera_feedback": [("Feedback", "sphere", 120, O)],
    "SkyBox_LayerA": [("SkyA", "sky", 20000, O)],
    "SkyBox_LayerB": [("SkyB", "sky", 19000, O)],
    "Jetboy": [("Body", "octa", (20, 15, 30), O), ("Wing", "box", (60, 4, 20), (0, 0, -5))],
    "Jetboy_huge": [("Body", "octa", (50, 40, 75), O), ("Wing", "box", (150, 10, 50), (0, 0, -10))],
    "Jetboy_huge_balls": [("Ball_%02d" % i, "sphere", 40, ring(i, 4, 120)) for i in range(1, 5)],
    "Jetboy_huge_light": one("Jetboy_huge_light", "sphere", 80),
    "Jetboy_jet": one("Jetboy_jet", "octa", (8, 8, 25)),
    "Jetboy_huge_jet": one("Jetboy_huge_jet", "octa", (20, 20, 60)),
    "Jetboy_collision_alert": one("Jetboy_collision_alert", "ring", (50, 4)),
    "Jetboy_bomb": one("Jetboy_bomb", "sphere", 100),
    # The player's shots are bolts 84 long at the scales the game fires them (0.2, 0.25, 1): longer
    # than the 83 units a shot flies in a 60 Hz frame, so none jumps over a target (Chacacter.cs).
    "Shot_01": one("Shot_01", "octa", (5, 5, 210)),
    "Shot_02": one("Shot_02", "octa", (7, 7, 168)),
    "Shot_03": one("Shot_03", "octa", (10, 10, 42)),
    "Jumpgate": one("Jumpgate", "ring", (400, 30)),
    "Jumpgate_Light": one("Jumpgate_Light", "sphere", 380),
    "Mirino_a": one("Mirino_a", "ring", (40, 3)),
    "Mirino_b": one("Mirino_b", "ring", (30, 2)),
    "Moto_Avatar": one("Moto_Avatar", "box", (20, 30, 60)),
    "Target": one("Target", "octa", 50),
    "dummy": one("dummy", "box", 1),
    "Satellite_Killer_01": one("Satellite_Killer_01", "octa", 60),
    "Satellite_Target_01": one("Satellite_Target_01", "box", 120),
    "Detriti_a_01": one("Detriti_a_01", "octa", 20),
    "Detriti_b_01": one("Detriti_b_01", "box", 30),
    "Detriti_c_01": one("Detriti_c_01", "sphere", 18),
    "Detriti_d_01": one("Detriti_d_01", "octa", (25, 15, 20)),
    "Detriti_e_01": one("Detriti_e_01", "box", (40, 20, 25)),
    "Ufo_01": one("Ufo_01", "sphere", (50, 20, 50)),
    "Ufo_shot": one("Ufo_shot", "octa", 12),
    "Ufo_mine": one("Ufo_mine", "octa", 30),
    "Bonus_01": one("Bonus_01", "box", 50),
    "FallObject_01": one("FallObject_01", "octa", 75),
    "Boss_01": one("Boss_01", "sphere", 200),
}

# ---------------------------------------------------------------- textures and fonts
# name: (width, height, colour or "particle"/"gradient"); colour = (r, g, b[, a])
WHITE = (255, 255, 255)
TEXTURES = {n: (64, 64, WHITE) for n in
            ["button_a", "core_energy_bar", "core_energy_box", "if_cell", "if_life", "if_multiply", "if_time"]
            + ["if_bomb_%02d" % i for i in range(4)] + ["if_combo_%02d" % i for i in range(11)]}
TEXTURES.update({
    "blank": (1, 1, WHITE),
    "gradient": (64, 64, "gradient"),
    "logo": (256, 64, (200, 200, 220)),
    "background": (64, 64, (10, 10, 30)),
    "particle": (32, 32, "particle"),
})

# name: point size (DejaVu Sans, characters 32..126, '?' for any other)
FONTS = {"Calibri_Big": 28, "Calibri_Med": 18, "Calibri_Small": 12,
         "Digitall": 20, "ZeroesTwo_Small": 12, "MenuFont": 24}
FONT_FAMILY = "DejaVu Sans"

# ---------------------------------------------------------------- PNG
def png(w, h, pixel):
    """RGBA PNG bytes; pixel(x, y) -> (r, g, b, a)."""
    rows = b"".join(b"\0" + bytes(c for x in range(w) for c in pixel(x, y)) for y in range(h))
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 6, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b""))

def texture_pixel(w, h, kind):
    if kind == "particle":   # soft white round spot
        def px(x, y):
            d = math.hypot(x + 0.5 - w / 2, y + 0.5 - h / 2) / (w / 2)
            return (255, 255, 255, int(255 * max(0.0, 1 - d) ** 2))
        return px
    if kind == "gradient":   # dark blue at the top to black at the bottom
        return lambda x, y: (0, int(20 * (1 - y / h)), int(80 * (1 - y / h)), 255)
    rgba = tuple(kind) + (255,) * (4 - len(kind))
    return lambda x, y: rgba

# ---------------------------------------------------------------- shapes -> triangles
# A triangle is three (position, normal, uv) corners, counter-clockwise seen from outside.
def norm(v):
    l = math.sqrt(sum(c * c for c in v)) or 1.0
    return tuple(c / l for c in v)

def cross(a, b):
    return (a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0])

def sphere_uv(p):
    return (0.5 + math.atan2(p[2], p[0]) / (2 * math.pi), 0.5 - math.asin(max(-1, min(1, p[1]))) / math.pi)

def unit_sphere():
    t = (1 + math.sqrt(5)) / 2
    vs = [norm(v) for v in [(-1, t, 0), (1, t, 0), (-1, -t, 0), (1, -t, 0), (0, -1, t), (0, 1, t),
                            (0, -1, -t), (0, 1, -t), (t, 0, -1), (t, 0, 1), (-t, 0, -1), (-t, 0, 1)]]
    fs = [(0, 11, 5), (0, 5, 1), (0, 1, 7), (0, 7, 10), (0, 10, 11), (1, 5, 9), (5, 11, 4), (11, 10, 2),
          (10, 7, 6), (7, 1, 8), (3, 9, 4), (3, 4, 2), (3, 2, 6), (3, 6, 8), (3, 8, 9), (4, 9, 5),
          (2, 4, 11), (6, 2, 10), (8, 6, 7), (9, 8, 1)]
    tris = []
    for a, b, c in fs:   # subdivide once: 80 faces
        a, b, c = vs[a], vs[b], vs[c]
        ab, bc, ca = (norm(tuple((x + y) / 2 for x, y in zip(p, q))) for p, q in ((a, b), (b, c), (c, a)))
        tris += [(a, ab, ca), (b, bc, ab), (c, ca, bc), (ab, bc, ca)]
    return [tuple((p, p, sphere_uv(p)) for p in t) for t in tris]

def unit_octa():
    v = [(1, 0, 0), (-1, 0, 0), (0, 1, 0), (0, -1, 0), (0, 0, 1), (0, 0, -1)]
    tris = []
    for sx in (0, 1):
        for sy in (2, 3):
            for sz in (4, 5):
                t = [v[sx], v[sy], v[sz]]
                if sum(cross(t[0], t[1])[i] * t[2][i] for i in range(3)) < 0:
                    t = [t[0], t[2], t[1]]
                n = norm(tuple(sum(p[i] for p in t) for i in range(3)))
                tris.append(tuple((p, n, uv) for p, uv in zip(t, [(0, 1), (1, 1), (0.5, 0)])))
    return tris

def unit_box():
    tris = []
    for axis in range(3):
        for s in (1, -1):
            n = [0, 0, 0]; n[axis] = s
            u = [0, 0, 0]; u[(axis + 1) % 3] = 1
            v = cross(n, u)
            c = [tuple(0.5 * (n[i] + a * u[i] + b * v[i]) for i in range(3)) for a, b in ((-1, -1), (1, -1), (1, 1), (-1, 1))]
            uv = [(0, 1), (1, 1), (1, 0), (0, 0)]
            q = [(c[k], tuple(n), uv[k]) for k in range(4)]
            tris += [(q[0], q[1], q[2]), (q[0], q[2], q[3])]
    return tris

def torus(R, r, seg=16, side=6):
    def corner(i, j):
        a, b = 2 * math.pi * i / seg, 2 * math.pi * j / side
        n = (math.cos(b) * math.cos(a), math.sin(b), math.cos(b) * math.sin(a))
        p = ((R + r * math.cos(b)) * math.cos(a), r * math.sin(b), (R + r * math.cos(b)) * math.sin(a))
        return (p, n, (i / seg, j / side))
    tris = []
    for i in range(seg):
        for j in range(side):
            a, b, c, d = corner(i, j), corner(i + 1, j), corner(i + 1, j + 1), corner(i, j + 1)
            tris += [(a, c, b), (a, d, c)]
    return tris

def place(tris, scale, offset, up=None):
    """Scale, optionally turn local y to `up`, then move; normals stay unit length."""
    if up:
        y = norm(up)
        x = norm(cross((0, 1, 0) if abs(y[1]) < 0.9 else (1, 0, 0), y))
        z = cross(x, y)
    else:
        x, y, z = (1, 0, 0), (0, 1, 0), (0, 0, 1)
    turn = lambda v: tuple(v[0] * x[i] + v[1] * y[i] + v[2] * z[i] for i in range(3))
    out = []
    for t in tris:
        out.append(tuple((tuple(a + b for a, b in zip(turn(tuple(p[i] * scale[i] for i in range(3))), offset)),
                          norm(turn(tuple(n[i] / scale[i] for i in range(3)))), uv) for p, n, uv in t))
    return out

def mesh_triangles(shape, size, offset):
    if shape == "ring":
        return place(torus(*size), (1, 1, 1), offset)
    scale = size if isinstance(size, (tuple, list)) else (size,) * 3
    if shape == "sky":   # inside-out sphere: reversed winding, inward normals
        return [tuple((p, tuple(-c for c in n), uv) for p, n, uv in reversed(t))
                for t in place(unit_sphere(), scale, offset)]
    base = {"sphere": unit_sphere, "octa": unit_octa, "box": unit_box, "plate": unit_box}[shape]()
    return place(base, scale, offset, up=offset if shape == "plate" else None)

def obj_text(model, rows):
    lines = ["mtllib %s.mtl" % model]
    k = 0
    for name, shape, size, offset in rows:
        lines += ["o " + name, "usemtl " + name]   # own material: own effect per mesh
        for t in mesh_triangles(shape, size, offset):
            for p, n, uv in t:
                lines += ["v %.3f %.3f %.3f" % p, "vn %.4f %.4f %.4f" % n, "vt %.4f %.4f" % uv]
            lines.append("f " + " ".join("%d/%d/%d" % (k + i, k + i, k + i) for i in (1, 2, 3)))
            k += 3
    return "\n".join(lines) + "\n"

MTL = "newmtl %s\nKa 0.2 0.2 0.2\nKd %s\nKs 0.2 0.2 0.2\nNs 16\nd 1\n"
GREY, NIGHT = "0.8 0.8 0.8", "0.02 0.03 0.08"                 # the sky is dark, the rest grey

SPRITEFONT = """<?xml version="1.0" encoding="utf-8"?>
<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">
  <Asset Type="Graphics:FontDescription">
    <FontName>%s</FontName>
    <Size>%d</Size>
    <Spacing>0</Spacing>
    <UseKerning>true</UseKerning>
    <Style>Regular</Style>
    <DefaultCharacter>?</DefaultCharacter>
    <CharacterRegions><CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion></CharacterRegions>
  </Asset>
</XnaContent>
"""

# ---------------------------------------------------------------- write everything
def main(out):
    mgcb = ["/outputDir:bin", "/intermediateDir:obj", "/platform:DesktopGL", "/profile:Reach", "/compress:False", ""]
    def write(rel, data, importer=None, processor=None, params=()):
        path = os.path.join(out, rel)
        os.makedirs(os.path.dirname(path), exist_ok=True)
        with open(path, "wb") as f:
            f.write(data.encode() if isinstance(data, str) else data)
        if importer:
            mgcb.extend(["#begin " + rel, "/importer:" + importer, "/processor:" + processor]
                        + ["/processorParam:" + p for p in params] + ["/build:" + rel, ""])
    for name, size in FONTS.items():
        write("Fonts/%s.spritefont" % name, SPRITEFONT % (FONT_FAMILY, size),
              "FontDescriptionImporter", "FontDescriptionProcessor", ["PremultiplyAlpha=True", "TextureFormat=Color"])
    for name, (w, h, kind) in TEXTURES.items():
        write("Textures/%s.png" % name, png(w, h, texture_pixel(w, h, kind)), "TextureImporter", "TextureProcessor",
              ["ColorKeyEnabled=False", "GenerateMipmaps=False", "PremultiplyAlpha=True", "TextureFormat=Color"])
    for name, rows in MODELS.items():
        assert len({r[0] for r in rows}) == len(rows), "mesh names must differ in " + name
        write("Models/%s.mtl" % name, "".join(MTL % (r[0], NIGHT if r[1] == "sky" else GREY) for r in rows))
        write("Models/%s.obj" % name, obj_text(name, rows), "XImporter", "ModelProcessor")
    write("Content.mgcb", "\n".join(mgcb))

if __name__ == "__main__":
    main(sys.argv[1] if len(sys.argv) > 1 else "content_src")
