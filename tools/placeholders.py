#!/usr/bin/env python3
"""Writes the game's placeholder content under Content/ and the Content.mgcb that builds it.

The art is blank: each texture is one flat colour at the size the layout implies. The sound is
silent: XACT settings, wave banks and sound banks in the format MonoGame's XACT readers take,
with every cue the code plays. The opening movie is a tiny asset that holds only its duration and
frame size, read by the video stand-in in stubs/. The fonts' character regions hold every
character of the game's string literals.

Run from the project's root: python3 tools/placeholders.py
"""
import os, re, struct, zlib, glob

CONTENT = 'Content'
FONT_FILE = '/usr/share/fonts/opentype/ipafont-gothic/ipag.ttf'

W, H = 800, 600          # screen
RW, RH = 1600, 1200      # room canvas

# name: (width, height, (r, g, b, a))
TEXTURES = {
    'fadeout': (W, H, (0, 0, 0, 255)),
    'white': (W, H, (255, 255, 255, 255)),
    'opCredit/credit_end': (W, H, (20, 20, 30, 255)),
    'advertisement/background': (W, H, (60, 40, 70, 255)),
    'start/background': (W, H, (25, 25, 40, 255)),
    'start/footstamp': (24, 32, (120, 90, 80, 255)),
    'start/menu': (230, 160, (200, 190, 170, 255)),
    'start/cursor': (40, 40, (220, 60, 60, 255)),
    'start/cursor_line': (300, 40, (150, 50, 50, 160)),
    'config/background': (W, H, (40, 50, 60, 255)),
    'config/cursor': (40, 56, (220, 60, 60, 255)),
    'config/round': (40, 40, (240, 200, 80, 255)),
    'config/bar': (10, 25, (80, 200, 120, 255)),
    'saveAndLoad/background': (W, H, (50, 35, 45, 255)),
    'saveAndLoad/blossom': (24, 24, (250, 180, 200, 255)),
    'saveAndLoad/slot_save': (W, H, (0, 0, 0, 0)),
    'saveAndLoad/slot_load': (W, H, (0, 0, 0, 0)),
    'saveAndLoad/slot_sel': (625, 158, (255, 240, 200, 255)),
    'room/title/background': (W, H, (0, 0, 0, 255)),
    'room/balloonTalk': (64, 64, (255, 255, 255, 255)),
    'room/balloonCloud': (64, 64, (220, 235, 255, 255)),
    'room/balloonExp': (64, 64, (255, 245, 200, 255)),
    'room/menu/background': (600, 200, (235, 225, 205, 255)),
    'room/menu/cursor': (60, 60, (255, 220, 0, 110)),
    'room/menu/save': (60, 60, (90, 120, 200, 255)),
    'room1/background': (RW, RH, (150, 130, 90, 255)),
    'room1/title/string': (400, 60, (240, 240, 240, 255)),
}
for glyph in ['ma', 'yo', 'na', 'ka', 'i', 'ga']:
    TEXTURES['start/title_' + glyph] = (200, 200, (230, 230, 230, 255))
for glyph in ['1', 'ma', 'yo', 'naka', 'no', 'o', 'syoku', 'zi', 'ha', 'ika', 'ga', 'q']:
    TEXTURES['room1/title/' + glyph] = (64, 64, (240, 240, 240, 255))
# 部屋の物：絵と、同じ大きさの高さマップ（透明＝高さなし）
ROOM_OBJECTS = {
    'background_sakura': (120, 80, (250, 190, 210, 255)),
    'background_himawari': (120, 80, (250, 220, 80, 255)),
    'background_momiji': (120, 80, (220, 90, 50, 255)),
    'background_matsu': (120, 80, (60, 140, 80, 255)),
    'background_floor_matsu': (80, 60, (60, 140, 80, 255)),
    'background_husuma_open': (300, 260, (40, 30, 30, 255)),
    'background_husuma_break': (300, 260, (170, 160, 140, 255)),
    'husuma_break_husuma': (120, 200, (190, 180, 160, 255)),
    'husuma_break_rankan': (300, 60, (110, 80, 50, 255)),
    'tokonoma': (400, 300, (120, 100, 70, 255)),
    'tokonoma_tsubo_move': (400, 300, (120, 100, 70, 255)),
    'tokonoma_hako_open': (400, 300, (120, 100, 70, 255)),
    'tokonoma_open': (100, 80, (30, 25, 20, 255)),
    'tokonoma_water1': (100, 80, (60, 90, 140, 255)),
    'tokonoma_momiji': (100, 80, (200, 80, 50, 255)),
    'tokonoma_nomomiji': (100, 80, (70, 110, 160, 255)),
    'tokonoma_nosakura': (80, 80, (40, 40, 60, 255)),
    'tokonoma_tana_notea': (60, 40, (110, 90, 60, 255)),
    'tsubo_hako': (100, 120, (140, 110, 150, 255)),
    'tsubo_water_lave': (100, 120, (120, 120, 170, 255)),
    'hako_notsubo': (100, 120, (130, 90, 60, 255)),
    'hako_open': (100, 120, (150, 110, 70, 255)),
    'hako_nohimawari': (100, 120, (150, 110, 70, 255)),
    'tsubo_move': (60, 90, (140, 110, 150, 255)),
    'chabudai': (200, 150, (100, 60, 40, 255)),
}
for name in ['chabudai_mizusashi_nofood', 'chabudai_mizusashi_switch_put', 'chabudai_nomizusashi_food',
             'chabudai_nomizusashi_nofood', 'chabudai_nomizusashi_switch_put']:
    ROOM_OBJECTS[name] = (200, 150, (100, 60, 40, 255))
for n in range(4):
    ROOM_OBJECTS['background_stick%d_take' % n] = (60, 120, (90, 70, 50, 255))
    if n > 0:
        ROOM_OBJECTS['background_stick%d' % n] = (60, 120, (90, 70, 50, 255))
for name, texture in ROOM_OBJECTS.items():
    TEXTURES['room1/' + name] = texture
HEIGHT_MAPS = ['background', 'background_husuma_break', 'chabudai_mizusashi_nofood', 'chabudai_mizusashi_switch_put',
               'chabudai_nomizusashi_food', 'chabudai_nomizusashi_nofood', 'chabudai_nomizusashi_switch_put',
               'tokonoma_tsubo_move', 'tokonoma_hako_open', 'tokonoma_open', 'tokonoma_water1', 'tokonoma_momiji',
               'tokonoma_nomomiji']
for name in HEIGHT_MAPS:
    w, h, _ = TEXTURES['room1/' + name]
    TEXTURES['room1/height/' + name] = (w, h, (0, 0, 0, 0))
ITEMS = {'sakura': (250, 190, 210), 'himawari': (250, 220, 80), 'momiji': (220, 90, 50), 'matsu': (60, 140, 80),
         'key': (200, 170, 60), 'stick': (120, 90, 60), 'mizusashi': (180, 180, 190), 'mizusashi_water': (90, 140, 220)}
for name, rgb in ITEMS.items():
    TEXTURES['room1/item/' + name] = (60, 60, rgb + (255,))

# フォント：名前、大きさ
FONTS = {'saveAndLoad/saveAndLoadFont': 24, 'room/roomFont': 18, 'Debug/DebugFont': 12}

SE_CUES = ['move', 'sel', 'boo', 'door', 'laugh', 'fstep', 'footstep_walk_in', 'footstep_run_in']
ZINGLE_CUES = ['title']
BGM_CUES = ['ninngyouasobi', 'wappenya']

MOVIE_MSEC = 3000


def write(path, data):
    path = os.path.join(CONTENT, path)
    os.makedirs(os.path.dirname(path) or '.', exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


def png(width, height, rgba):
    row = b'\0' + bytes(rgba) * width
    def chunk(kind, body):
        return struct.pack('>I', len(body)) + kind + body + struct.pack('>I', zlib.crc32(kind + body) & 0xffffffff)
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', width, height, 8, 6, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(row * height, 9)) + chunk(b'IEND', b''))


# ---- XACT ----------------------------------------------------------------------------------
SILENCE_RATE = 22050
SILENCE = b'\0' * (SILENCE_RATE // 10 * 2)     # 0.1 s of 16-bit mono


def wave_bank(name):
    """One entry of silent 16-bit mono PCM. Segments: bank data, entry meta data, seek tables,
    entry names, wave data."""
    bank_data = struct.pack('<ii', 0, 1) + name.encode().ljust(64, b'\0') + struct.pack('<iii', 24, 0, 4)
    header_len = 12 + 5 * 8
    meta_offset = header_len + len(bank_data)
    data_offset = meta_offset + 24
    # format: codec PCM (0), 1 channel, rate, block align 2, 16 bits
    fmt = 0 | (1 << 2) | (SILENCE_RATE << 5) | (2 << 23) | (1 << 31)
    meta = struct.pack('<iIiiii', 0, fmt, 0, len(SILENCE), 0, 0)
    segments = [(header_len, len(bank_data)), (meta_offset, 24), (0, 0), (0, 0), (data_offset, len(SILENCE))]
    head = b'WBND' + struct.pack('<ii', 44, 44) + b''.join(struct.pack('<ii', o, l) for o, l in segments)
    return head + bank_data + meta + SILENCE


def sound_bank(wave_bank_name, cues, category, with_wave=True):
    """Simple cues, each with its own sound. A sound plays track 0 of the named wave bank, or,
    without a wave, is a complex sound with no clips: MonoGame's DesktopGL cannot stream XACT
    wave banks, and the music banks are opened for streaming."""
    header_len = 74
    wave_names_offset = header_len
    names = b'\0'.join(c.encode() for c in cues) + b'\0'
    names_offset = wave_names_offset + 64
    simple_offset = names_offset + len(names)
    sounds_offset = simple_offset + 5 * len(cues)
    if with_wave:
        sound = struct.pack('<BHBhBHHB', 0, category, 0xB4, 0, 0, 0, 0, 0)
    else:
        sound = struct.pack('<BHBhBHB', 1, category, 0xB4, 0, 0, 0, 0)
    simple = b''.join(struct.pack('<BI', 0, sounds_offset + i * len(sound)) for i in range(len(cues)))
    head = (b'SDBK' + struct.pack('<HHHIIB', 46, 43, 0, 0, 0, 1)
            + struct.pack('<HHHHBHHH', len(cues), 0, 0, len(cues), 1, len(cues), len(names), 0)
            + struct.pack('<10I', simple_offset, 0, names_offset, 0, 0, 0, wave_names_offset, 0, 0, sounds_offset))
    assert len(head) == header_len
    return head + wave_bank_name.encode().ljust(64, b'\0') + names + simple + sound * len(cues)


def global_settings(categories):
    """Categories only: no variables, curves or effects."""
    header_len = 77
    cats_offset = header_len
    cat = struct.pack('<BHHBHBB', 0xFF, 0, 0, 0, 0, 0xB4, 0)
    names = b''.join(c.encode() + b'\0' for c in categories)
    names_offset = cats_offset + len(cat) * len(categories)
    end = names_offset + len(names)
    head = (b'XGSF' + struct.pack('<HHHIIB', 46, 42, 0, 0, 0, 1)
            + struct.pack('<HHHHHHH', len(categories), 0, 0x16, 0x16, 0, 0, 0)
            + struct.pack('<11I', cats_offset, end, 0, 0, 0, 0, names_offset, end, end, end, end))
    assert len(head) == header_len
    return head + cat * len(categories) + names


# ---- movie ---------------------------------------------------------------------------------
def video_xnb(msec, width, height):
    reader = b'Microsoft.Xna.Framework.Media.VideoReader, MayonakaMayoiga'
    body = (bytes([1, len(reader)]) + reader + struct.pack('<i', 0) + bytes([0, 1])
            + struct.pack('<iii', msec, width, height))
    return b'XNBd' + bytes([5, 0]) + struct.pack('<I', 10 + len(body)) + body


# ---- fonts ---------------------------------------------------------------------------------
def used_characters():
    chars = set()
    for path in glob.glob('src/**/*.cs', recursive=True):
        for literal in re.findall(r'"((?:[^"\\\n]|\\.)*)"', open(path, encoding='utf-8').read()):
            chars.update(c for c in literal if ord(c) > 126)
    return sorted(chars)


def sprite_font(size, extra):
    regions = ['<CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion>']
    regions += ['<CharacterRegion><Start>&#%d;</Start><End>&#%d;</End></CharacterRegion>' % (ord(c), ord(c))
                for c in extra]
    return ('<?xml version="1.0" encoding="utf-8"?>\n'
            '<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">\n'
            '  <Asset Type="Graphics:FontDescription">\n'
            '    <FontName>%s</FontName>\n    <Size>%d</Size>\n    <Spacing>0</Spacing>\n'
            '    <UseKerning>true</UseKerning>\n    <Style>Regular</Style>\n'
            '    <DefaultCharacter>*</DefaultCharacter>\n    <CharacterRegions>\n      %s\n'
            '    </CharacterRegions>\n  </Asset>\n</XnaContent>\n') % (FONT_FILE, size, '\n      '.join(regions))


def mgcb(textures, fonts, copies):
    out = ['#----------------------------- Global Properties ----------------------------#', '',
           '/outputDir:bin/$(Platform)', '/intermediateDir:obj/$(Platform)', '/platform:DesktopGL',
           '/config:', '/profile:Reach', '/compress:False', '',
           '#---------------------------------- Content ---------------------------------#', '']
    for name in textures:
        out += ['#begin %s.png' % name, '/importer:TextureImporter', '/processor:TextureProcessor',
                '/processorParam:PremultiplyAlpha=False', '/processorParam:TextureFormat=Color',
                '/build:%s.png' % name, '']
    for name in fonts:
        out += ['#begin %s.spritefont' % name, '/importer:FontDescriptionImporter',
                '/processor:FontDescriptionProcessor', '/processorParam:PremultiplyAlpha=False',
                '/processorParam:TextureFormat=Color', '/build:%s.spritefont' % name, '']
    for name in copies:
        out += ['#begin %s' % name, '/copy:%s' % name, '']
    return '\n'.join(out).encode()


def main():
    for name, (w, h, rgba) in TEXTURES.items():
        write(name + '.png', png(w, h, rgba))
    chars = used_characters()
    for name, size in FONTS.items():
        write(name + '.spritefont', sprite_font(size, [] if name.startswith('Debug') else chars).encode())
    write('opCredit/opcredit-wmv.xnb', video_xnb(MOVIE_MSEC, W, H))
    write('mayonakaMayoigaAudio.xgs', global_settings(['Default', 'Music']))
    for bank, cues, category, with_wave in [('SE', SE_CUES, 0, True), ('ZINGLE', ZINGLE_CUES, 0, True),
                                            ('BGM', BGM_CUES, 1, False)]:
        write(bank + '.xwb', wave_bank(bank))
        write(bank + '.xsb', sound_bank(bank, cues, category, with_wave))
    copies = ['opCredit/opcredit-wmv.xnb', 'mayonakaMayoigaAudio.xgs'] + \
             [b + e for b in ['SE', 'ZINGLE', 'BGM'] for e in ['.xwb', '.xsb']]
    write('Content.mgcb', mgcb(sorted(TEXTURES), sorted(FONTS), copies))


if __name__ == '__main__':
    main()
