#!/usr/bin/env python3
"""Writes the game's placeholder XACT audio into a folder (argument 1, default ./Audio):
Orbitroid.xgs (settings: categories Global, Default, Music), "Wave Bank.xwb" (silent
16-bit mono PCM waves) and "Sound Bank.xsb" (one cue per name in CUES).

Every sound is silent. Cues named Music_* are in category Music and loop forever; the
others are in Default and play once. The layouts follow what MonoGame 3.8.1's readers
parse (Audio/Xact/AudioEngine.cs, WaveBank.cs, SoundBank.cs, XactSound.cs, XactClip.cs).
Rerun with ./build.sh (or python3 make_xact.py Audio). Python 3, stdlib only.

Adding a cue: add its name to CUES (a name starting with Music_ makes a looping music cue;
LOOPING names the other cues that loop).
"""
import os, struct, sys

CUES = """
Music_Orbitroid_01 Music_Orbitroid_02 Music_Orbitroid_04 Music_Menu
Music_Orbitroid_Core_01 Music_Orbitroid_Core_02 Music_Orbitroid_Boss
Barriera_Shot Explosion_Core Explosion_Satellite_Target
Explosion_Zolla_01 Explosion_Zolla_02 Explosion_Zolla_03 Explosion_Zolla_04
Explosion_Zolla_05 Explosion_Zolla_06 Explosion_Zolla_07
Fall_Explosion_Barriera Jetboy_Death Jetboy_Explosion_Bomb
Jetboy_Huge_Transformation_In Jetboy_Huge_Transformation_Out Jetboy_Incoming Jumpgate
Rubble_Explosion_01 Skud_Cells_Unlock Skud_Seq_Right Skud_Seq_Wrong Skud_Shield_Destroyed
Ufo_Perfect Jetboy_Shot_01 Jetboy_Shot_01_powerup Jetboy_Shot_02 Jetboy_Shot_02_powerup
Jetboy_Shot_Huge Ambience_01 Jetboy_Bomb_Unavailable Menu_Select Menu_Move
Ufo_Explosion Ufo_Shot Ufo_Flock_Background Mine_Explosion Bonus_Take Player_Hit
FallObject_Explosion Boss_Explosion
""".split()

LOOPING = {"Ufo_Flock_Background"}                  # sounds (not music) that loop until stopped
CATEGORIES = ["Global", "Default", "Music"]          # index = category id in the sound bank
RATE = 22050
WAVES = [0.1, 2.0]                                   # seconds of silence: 0 = sound, 1 = music
BANK = "Wave Bank"                                   # the wave bank's name, as the sound bank names it
# XACT's usual variables: (name, flags 1=public 2=read-only 4=per cue 8=reserved, init, min, max)
VARIABLES = [("SpeedOfSound", 1, 343.5, 0, 1e6), ("ReleaseTime", 0x0F, 0, 0, 15000),
             ("AttackTime", 0x0F, 0, 0, 15000), ("NumCueInstances", 0x0F, 0, 0, 1024),
             ("Distance", 0x0D, 0, 0, 1e6), ("DopplerPitchScalar", 0x0D, 1, 0, 4),
             ("OrientationAngle", 0x0D, 0, -180, 180)]
VOL_0DB = 0xB4                                       # XACT's byte for 0 dB

def cstrings(names):
    return b"".join(n.encode() + b"\0" for n in names)

def xgs():
    head = 77
    cats = b"".join(struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0xFFFF, VOL_0DB, 3 if c == "Music" else 2)
                    for c in CATEGORIES)
    vars_ = b"".join(struct.pack("<Bfff", f, i, lo, hi) for _, f, i, lo, hi in VARIABLES)
    cat_names, var_names = cstrings(CATEGORIES), cstrings(v[0] for v in VARIABLES)
    o_cats = head; o_vars = o_cats + len(cats)
    o_catn = o_vars + len(vars_); o_varn = o_catn + len(cat_names)
    hdr = struct.pack("<4sHHHIIB", b"XGSF", 46, 42, 0, 0, 0, 3)
    hdr += struct.pack("<7H", len(CATEGORIES), len(VARIABLES), 16, 16, 0, 0, 0)
    hdr += struct.pack("<11I", o_cats, o_vars, 0, 0, 0, 0, o_catn, o_varn, 0, 0, 0)
    assert len(hdr) == head
    return hdr + cats + vars_ + cat_names + var_names

def xwb():
    datas = [bytes(2 * int(RATE * s)) for s in WAVES]
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)   # PCM, mono, rate, block align 2, 16-bit
    head, bank_data = 52, 96
    meta = b""; play = b""
    for d in datas:
        meta += struct.pack("<IIIIII", (len(d) // 2) << 4, fmt, len(play), len(d), 0, 0)
        play += d + bytes(-len(d) % 4)
    o_meta = head + bank_data; o_play = o_meta + len(meta)
    hdr = struct.pack("<4sii", b"WBND", 46, 44)
    for off, ln in [(head, bank_data), (o_meta, len(meta)), (0, 0), (0, 0), (o_play, len(play))]:
        hdr += struct.pack("<ii", off, ln)
    data = struct.pack("<ii64siiiiQ", 0, len(datas), BANK.encode(), 24, 0, 4, 0, 0)
    assert len(hdr) == head and len(data) == bank_data
    return hdr + data + meta + play

def xsb():
    head = 74
    names = cstrings(CUES)
    o_bank = head; o_names = o_bank + 64; o_cues = o_names + len(names); o_sounds = o_cues + 5 * len(CUES)
    # Every cue gets its own complex sound of one clip whose one event plays a wave:
    # sound (10 bytes) + clip header (9) + clip events (1 + 6 + 10) = 36 bytes.
    cues = b""; sounds = b""
    for i, name in enumerate(CUES):
        music = name.startswith("Music_")
        loop = music or name in LOOPING
        at = o_sounds + 36 * i
        cues += struct.pack("<BI", 4, at)
        sounds += struct.pack("<BHBhBHB", 1, CATEGORIES.index("Music" if music else "Default"),
                              VOL_0DB, 0, 0, 0, 1)
        sounds += struct.pack("<BIHH", VOL_0DB, at + 19, 0, 0)
        sounds += struct.pack("<BIH", 1, 1, 0)                           # 1 event: play wave at 0 s
        sounds += struct.pack("<BBHBBHH", 0, 0, 1 if music else 0, 0, 255 if loop else 0, 0, 0)
    assert len(sounds) == 36 * len(CUES)
    hdr = struct.pack("<4sHHHIIB", b"SDBK", 46, 43, 0, 0, 0, 3)
    hdr += struct.pack("<HHHHBHHH", len(CUES), 0, 0xFFFF, len(CUES), 1, len(CUES), len(names), 0)
    hdr += struct.pack("<10I", o_cues, 0, o_names, 0, 0, 0, o_bank, 0, 0, o_sounds)
    assert len(hdr) == head
    return hdr + BANK.encode().ljust(64, b"\0") + names + cues + sounds

def main(out):
    assert len(set(CUES)) == len(CUES), "cue names must differ"
    os.makedirs(out, exist_ok=True)
    for name, data in [("Orbitroid.xgs", xgs()), ("Wave Bank.xwb", xwb()), ("Sound Bank.xsb", xsb())]:
        with open(os.path.join(out, name), "wb") as f:
            f.write(data)

if __name__ == "__main__":
    main(sys.argv[1] if len(sys.argv) > 1 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "Audio"))
