#!/usr/bin/env python3
"""Stand-in for the Dorrovan barcode/vision reader ("the device"), which can't be had here.

A plain program that keeps one device's state (its configuration table, serial number, set
names, stored values, a picture it makes up from its image size, files it is sent) and answers
both SDKs from that state: Dorrovan.SDK's legacy frames (no length byte) and Dorrovan.SDK2's
frames with a length byte, each answered in the framing of the SDK that asked. Get frames look
alike in both, so with --legacy it answers every Get plain (06 value 0D), as the firmware that
Dorrovan.SDK reads does.

    python3 stubs/device/device.py [--port 4096] [--udp-port 4096] [--pty] [--legacy] [--dir FOLDER]

It listens on 127.0.0.1 only: TCP --port (any number of clients, a thread each), the UDP device
search on --udp-port, and with --pty a pseudo terminal that serves the same device as a serial
port (it prints "pty <path>" first; run the serial side with
LD_PRELOAD=stubs/device/libptyshim.so, see ptyshim.c). Once every socket is bound it prints a line
starting "listening". Uploads, firmware and W-command files go to --dir (default
/tmp/device-files). It runs until killed, or until the program that started it has gone.
Python 3 standard library only.
"""
import argparse
import os
import select
import socket
import struct
import sys
import tempfile
import termios
import threading
import time
import tty

ACK, NAK, CR, ETX, STX = 0x06, 0x15, 0x0D, 0x03, 0x02
LETTERS = b"MRGCDTW"

# The configuration table (the SFL CSV). Set_Get 0 = settable by a Menu command, 1 = read only.
COLUMNS = ["FullTag", "FullTagCh", "Value", "ValueRange", "CmdType", "ValueRefKey", "Set_Get",
           "Group", "Unit", "DefaultValue", "Remark"]
ROWS = [
    # FullTag, FullTagCh, Value, ValueRange, CmdType, ValueRefKey, Set_Get, Group, Unit
    ("INFTYP", "设备型号", "FV300", "", "R", "", "1", "INF", ""),
    ("INFNAM", "设备名称", "Reader-1", "", "M", "", "0", "INF", ""),
    ("INFSLV", "软件版本", "V2.0.1", "", "R", "", "1", "INF", ""),
    ("INFFMW", "固件版本", "FW20261201", "", "R", "", "1", "INF", ""),
    ("INFDEC", "解码库版本", "DEC3.2.0", "", "R", "", "1", "INF", ""),
    ("INFENG", "算法版本", "ENG1.4.2", "", "R", "", "1", "INF", ""),
    ("INFFOC", "对焦值", "0", "", "R", "", "1", "INF", ""),
    ("EDTTRI", "触发开启字符", "0x544F4E", "", "M", "", "0", "EDT", ""),
    ("EDTUTR", "触发关闭字符", "0x544F4646", "", "M", "", "0", "EDT", ""),
    ("DECWDE", "解码窗口", "1", "1:开启|0:关闭", "M", "", "0", "DEC", ""),
    ("DECWHL", "窗口左右边界", "00000639", "", "M", "DECWDE", "0", "DEC", ""),
    ("DECWVL", "窗口上下边界", "00000479", "", "M", "DECWDE", "0", "DEC", ""),
    ("CAMEXP", "曝光时间", "400", "10-10000", "M", "", "0", "CAM", "us"),
    ("CAMGAN", "增益", "4", "1-16", "M", "", "0", "CAM", ""),
    ("TRABAD", "波特率", "9", "5:9600|6:19200|7:38400|8:57600|9:115200", "M", "", "0", "TRA", "bps"),
    ("TRAPAR", "校验位", "0", "0:无|1:奇校验|2:偶校验", "M", "", "0", "TRA", ""),
    ("TRAD&S", "数据位停止位", "2", "0:7位1停止|1:7位2停止|2:8位1停止", "M", "TRAPAR", "0", "TRA", ""),
    ("TRAIPA", "IP地址", "127.0.0.1", "", "M", "", "0", "TRA", ""),
    ("TRAMSK", "子网掩码", "255.0.0.0", "", "M", "", "0", "TRA", ""),
    ("OTS", "OCR规则", "OCR&TTC1&TRC11;LTP0;TXS100;TXE500;TYS100;TYE300;CHC18;BGT11&END",
     "", "D", "", "0", "OCR", ""),
]
FULL_SIZES = {"FV500": (2592, 2048), "FV400": (1600, 1200), "FV300": (1280, 1024),
              "FV200": (1920, 1080), "FV100": (1280, 960), "FV50": (1024, 800), "FV30": (1024, 800)}


def log(*args):
    print("device:", *args, file=sys.stderr, flush=True)


def crc16(data):
    """CRC-16/XMODEM (poly 0x1021, init 0), as the SDKs' Crc16Ccitt computes it."""
    crc = 0
    for b in data:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else crc << 1
        crc &= 0xFFFF
    return crc


def length_bytes(n):
    """The length field of a framed request or reply: one byte up to 127, else 0x82 hi lo."""
    return bytes([n]) if n <= 127 else bytes([0x82, n >> 8, n & 0xFF])


def framed_answer(ok, letter, payload):
    """004 reply: ACK|NAK, length, state, type letter, payload, CR (length counts after itself)."""
    body = b"0" + letter + payload + b"\r"
    return bytes([ACK if ok else NAK]) + length_bytes(len(body)) + body


class Device:
    """The device's state, shared by every connection."""

    def __init__(self, folder, legacy=False):
        self.folder = folder
        self.legacy = legacy     # --legacy: every Get is answered plain
        os.makedirs(folder, exist_ok=True)
        self.lock = threading.RLock()
        self.rows = [dict(zip(COLUMNS, [v.encode("gb2312") for v in row] + [b"", b""]))
                     for row in ROWS]
        for row in self.rows:
            row["DefaultValue"] = row["Value"]
        self.sn = b"FV300A2612001"
        self.set_names = [b"Default", b"Line2"]
        self.shots = 0           # pictures taken so far; each capture makes a new one
        self.last_success = 0    # the shot of the last decoded picture
        self.push_sock = None    # UDP socket for REMON pushes (Dorrovan.SDK over TCP)

    # ---- the configuration table ----
    def row(self, tag):
        for row in self.rows:
            if row["FullTag"] == tag:
                return row
        return None

    def value(self, tag, default=b""):
        row = self.row(tag)
        return row["Value"] if row else default

    def set_value(self, tag, value):
        """A Menu/T/D write: only settable rows take it; 4 raw bytes of an address become text."""
        row = self.row(tag)
        if tag in (b"TRAIPA", b"TRAMSK") and len(value) == 4 and b"." not in value:
            value = ".".join(str(b) for b in value).encode()
        if row is None or row["Set_Get"] != b"0" or b"\n" in value or b"\r" in value:
            return False
        with self.lock:
            row["Value"] = value
        return True

    def config_csv(self):
        # The header starts with Tag (the 3-letter group): Dorrovan.SDK cuts whatever precedes "Tag".
        lines = [b"Tag," + ",".join(COLUMNS).encode()]
        # The SDKs split every line on commas, so a comma in a value (an OCR rule's character
        # list) is shown as a full-width comma; reads of the tag return the value itself.
        comma = "，".encode("gb2312")
        lines += [row["FullTag"][:3] + b"," + b",".join(row[c].replace(b",", comma) for c in COLUMNS)
                  for row in self.rows]
        return b"\r\n".join(lines)

    def set_names_text(self):
        size = sum(len(n) for n in self.set_names)
        return b"\r\n".join([b"size%04d" % size] + [b"s#" + n for n in self.set_names])

    def triggers(self):
        """The trigger on/off strings, stored as 0x + hex in EDTTRI/EDTUTR."""
        out = []
        for tag in (b"EDTTRI", b"EDTUTR"):
            try:
                out.append(bytes.fromhex(self.value(tag)[2:].decode()))
            except ValueError:
                out.append(b"")
        return out

    def newer_than(self, version):
        """Compares INFSLV with a version such as V1.7.9, part by part."""
        def parts(v):
            return [int(p) for p in v.lstrip("Vv").split(".") if p.isdigit()]
        return parts(self.value(b"INFSLV").decode()) > parts(version)

    # ---- pictures ----
    def image_size(self):
        """The decode window when DECWDE is 1 (multiples of 8), else the model's full size."""
        if self.value(b"DECWDE") == b"1":
            try:
                hl, vl = self.value(b"DECWHL"), self.value(b"DECWVL")
                w = (int(hl[4:8]) - int(hl[0:4]) + 1) // 8 * 8
                h = (int(vl[4:8]) - int(vl[0:4]) + 1) // 8 * 8
                if 0 < w < 3000 and 0 < h < 3000:
                    return w, h
            except ValueError:
                pass
        return FULL_SIZES.get(self.value(b"INFTYP").decode(), (1280, 1024))

    def capture(self):
        """Takes a new picture; every shot decodes, so it is also the last successful one."""
        with self.lock:
            self.shots += 1
            self.last_success = self.shots
            return self.shots

    def picture(self, shot):
        """An 8-bit grey picture of the image size: a gradient that moves with each shot and a
        band of bars drawn from the serial number's and the shot's bits."""
        w, h = self.image_size()
        ramp = bytes(range(256)) * (w // 256 + 2)
        img = bytearray(b"".join(ramp[(y + 4 * shot) & 255:][:w] for y in range(h)))
        bits = "".join(format(b, "08b") for b in self.sn + b"%04d" % (shot % 10000))
        bar = b"".join((b"\x00" if bit == "1" else b"\xff") * max(1, w // (2 * len(bits)))
                       for bit in bits)[:w - w // 8]
        for y in range(h // 3, 2 * h // 3):
            img[y * w + w // 16: y * w + w // 16 + len(bar)] = bar
        return bytes(img), w, h

    def decode(self, shot):
        """The text the device reports for a shot."""
        return b"%s#%06d" % (self.sn, shot)

    def trailer(self, text):
        """The 512 bytes after a streamed picture: MSG, the text, FF, padding, FF 03 0D 0A."""
        body = b"MSG" + text[:490] + b"\xff"
        return body + b"\x00" * (508 - len(body)) + b"\xff\x03\x0d\x0a"

    def image_reply(self, shot):
        pixels, w, h = self.picture(shot)
        return b"\x06%04d%04d" % (w, h) + pixels + b"\r"

    def fail_images(self):
        """The last two shots, kept as failed pictures (FAL)."""
        shots = [s for s in (self.shots - 1, self.shots) if s >= 0]
        return [self.picture(s) for s in shots]

    def fal_reply(self):
        images = self.fail_images()
        per_image = self.value(b"INFTYP") == b"FV30" or self.row(b"AUTCRT") is not None
        out = bytearray(b"\x06NO%02d" % len(images))
        if not per_image:
            w, h = images[0][1], images[0][2]
            return bytes(out + b"%04d%04d" % (w, h) + b"".join(p for p, _, _ in images))
        for pixels, w, h in images:
            params = b";".join(r["FullTag"] + b"=" + r["Value"] for r in self.rows if r["Group"] == b"CAM")
            out += b"%04d%04d" % (w, h) + pixels + params[:512].ljust(512, b"\x00")
        return bytes(out + b"\r")

    def jpeg(self, shot):
        """PHTSHT: a baseline greyscale JPEG of the picture, each 8x8 block kept as its mean
        (DC coefficients only), then the end tag 03 04 0D."""
        pixels, w, h = self.picture(shot)
        q = 8
        head = bytearray(b"\xff\xd8")
        head += b"\xff\xdb" + struct.pack(">HB", 67, 0) + bytes([q] + [1] * 63)
        head += b"\xff\xc0" + struct.pack(">HBHHBBBB", 11, 8, h, w, 1, 1, 0x11, 0)
        dc_bits = [0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0]
        head += b"\xff\xc4" + struct.pack(">HB", 31, 0x00) + bytes(dc_bits) + bytes(range(12))
        head += b"\xff\xc4" + struct.pack(">HB", 20, 0x10) + bytes([1] + [0] * 15) + b"\x00"
        head += b"\xff\xda" + struct.pack(">HBBBBBB", 8, 1, 1, 0x00, 0, 63, 0)
        codes, code, sym = {}, 0, 0
        for length, count in enumerate(dc_bits, 1):
            for _ in range(count):
                codes[sym] = (code, length)
                code, sym = code + 1, sym + 1
            code <<= 1
        data, acc, nacc = bytearray(), 0, 0

        def put(value, length):
            nonlocal acc, nacc
            acc, nacc = (acc << length) | value, nacc + length
            while nacc >= 8:
                nacc -= 8
                data.append((acc >> nacc) & 0xFF)
                if data[-1] == 0xFF:
                    data.append(0)
            acc &= (1 << nacc) - 1

        prev = 0
        for by in range(0, h, 8):
            for bx in range(0, w, 8):
                total = count = 0
                for y in range(by, min(by + 8, h)):
                    part = pixels[y * w + bx: y * w + min(bx + 8, w)]
                    total, count = total + sum(part), count + len(part)
                dc = round((total / count - 128) * 8 / q)
                diff, prev = dc - prev, dc
                cat = abs(diff).bit_length()
                put(*codes[cat])
                if cat:
                    put(diff if diff > 0 else diff + (1 << cat) - 1, cat)
                put(0, 1)  # end of block: the only AC symbol
        if nacc:
            put((1 << (8 - nacc)) - 1, 8 - nacc)
        return bytes(head + data) + b"\xff\xd9\x03\x04\x0d"

    # ---- files ----
    def save(self, name, data):
        name = os.path.basename(name.decode("latin-1").strip()) or "unnamed"
        path = os.path.join(self.folder, name)
        with self.lock, open(path, "wb") as f:
            f.write(data)
        log("saved", path, len(data), "bytes")
        return path

    def load(self, name):
        path = os.path.join(self.folder, os.path.basename(name.decode("latin-1").strip()))
        if os.path.isfile(path):
            with open(path, "rb") as f:
                return f.read()
        return None

    # ---- UDP pushes (Dorrovan.SDK registers its port with REMON) ----
    def push(self, port, shot):
        """Sends a shot's picture and its text by UDP to 127.0.0.1:port."""
        with self.lock:
            if self.push_sock is None:
                self.push_sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
                # a source port in 9001..9010, as Dorrovan.SDK expects, but none that its listener takes
                for p in [9001, 9002, 9004, 9005, 9007, 9008, 9010, 0]:
                    try:
                        self.push_sock.bind(("127.0.0.1", p))
                        break
                    except OSError:
                        continue
        pixels, w, h = self.picture(shot)
        text = self.decode(shot)
        seq = struct.pack(">H", shot & 0xFFFF)
        for kind, size, data in ((b"RAW", b"%04d%04d" % (w, h), pixels),
                                 (b"MSG", b"%08d" % len(text), text)):
            self.push_sock.sendto(b"STA" + kind + b"D01" + size + seq + b"END", ("127.0.0.1", port))
            for i in range(0, len(data), 1024):
                packet = b"D01" + seq + struct.pack(">H", i // 1024) + data[i:i + 1024]
                self.push_sock.sendto(packet, ("127.0.0.1", port))
                if i // 1024 % 16 == 15:
                    time.sleep(0.001)  # paced, so a busy listener drops nothing
            time.sleep(0.01)


class Closed(Exception):
    """The other end went away."""


class Session:
    """One link to the device (a TCP client, or whoever has the pty open)."""

    def __init__(self, device, fd, read, write, serial):
        self.device, self.fd, self._read, self._write = device, fd, read, write
        self.serial = serial
        self.wlock = threading.Lock()
        self.reset()

    def reset(self):
        self.buf = bytearray()
        self.legacy = None       # True after a Dorrovan.SDK frame, False after a Dorrovan.SDK2 frame
        self.last = b""          # the previous request's letter and tag
        self.streaming = False
        self.ending = False      # the stream was ended by the trigger-off string
        self.push_port = 0
        self.used = False        # something came in since the last reset

    # ---- bytes in and out ----
    def fill(self, timeout):
        """Reads what has arrived into buf; False when nothing came within timeout."""
        ready, _, _ = select.select([self.fd], [], [], timeout)
        if not ready:
            return False
        data = self._read()
        if data is None:  # woken with nothing to read after all
            return True
        if not data:
            raise Closed()
        self.buf += data
        self.used = True
        return True

    def read_exact(self, n, timeout):
        end = time.time() + timeout
        while len(self.buf) < n:
            if not self.fill(max(0.0, end - time.time())):
                raise TimeoutError()
        data = bytes(self.buf[:n])
        del self.buf[:n]
        return data

    def read_until_quiet(self, first, quiet):
        if not self.buf:
            self.fill(first)
        while self.fill(quiet):
            pass
        data = bytes(self.buf)
        self.buf.clear()
        return data

    def send(self, data):
        with self.wlock:
            self._write(data)

    def reply(self, data):
        """A reply to a request; none while the link carries the picture stream."""
        if not self.streaming:
            self.send(data)

    def answer(self, ok, letter, payload, legacy_payload=None):
        """A reply in the framing of the SDK that asked (a Get plain with --legacy)."""
        if self.legacy or (letter == b"G" and self.device.legacy):
            lead = bytes([ACK if ok else NAK])
            self.reply(lead + (payload if legacy_payload is None else legacy_payload) + b"\r")
        else:
            self.reply(framed_answer(ok, letter, payload))

    # ---- telling requests apart ----
    def parse(self):
        """(kind, length) of the unit at the start of buf, or (None, 0) while incomplete."""
        b = self.buf
        if b[0] == STX:
            if len(b) < 3:
                return None, 0
            if b[2] != CR or b[1] not in LETTERS:
                return "raw", self.raw_length()
            if len(b) >= 4:
                if b[3] == 0x82:
                    total = 6 + (b[4] << 8 | b[5]) if len(b) >= 6 else 0
                else:
                    total = 4 + b[3] if b[3] <= 127 else 0
                if total and len(b) >= total and b[total - 1] == ETX:
                    return "framed", total
            # no length byte: the frame ends at an ETX that ends what came or precedes the next
            # STX (a value may hold an 03 byte, such as an address's)
            end = b.find(ETX, 3)
            while end >= 0 and end + 1 < len(b) and b[end + 1] != STX:
                end = b.find(ETX, end + 1)
            return ("legacy", end + 1) if end >= 3 else (None, 0)
        texts = [b"STOR "] + [t for t in self.device.triggers() if t]
        if b.startswith(b"STOR "):
            end = b.find(b"\r\n")
            return ("stor", end + 2) if end > 0 else (None, 0)
        for t in texts[1:]:
            if b.startswith(t):
                return "trigger", len(t)
        if any(t.startswith(bytes(b)) for t in texts):
            return None, 0
        return "raw", self.raw_length()

    def raw_length(self):
        nxt = self.buf.find(bytes([STX]), 1)
        return nxt if nxt > 0 else len(self.buf)

    def serve(self):
        while True:
            while not self.buf:
                self.fill(None)
            kind, n = self.parse()
            if kind is None:
                if self.fill(0.3):
                    continue
                kind, n = "raw", len(self.buf)
            unit = bytes(self.buf[:n])
            del self.buf[:n]
            try:
                self.handle(kind, unit)
            except (Closed, ConnectionError):
                raise
            except Exception as e:  # a malformed request never stops the device
                log("could not handle", unit[:40], type(e).__name__, e)

    # ---- requests ----
    def handle(self, kind, unit):
        if kind == "raw":
            self.send(unit)  # bytes that are no frame come back as they are, even inside a stream
        elif kind == "trigger":
            self.trigger(unit == self.device.triggers()[0])
        elif kind == "stor":
            self.stor(unit)
        else:
            letter = unit[1:2]
            if kind == "framed":
                body = unit[6:-1] if unit[3] == 0x82 else unit[4:-1]
            else:
                body = unit[3:-1]
            if letter != b"G" and body != b"RAWIMG":  # both SDKs send these frames alike
                self.legacy = kind == "legacy"
            getattr(self, "on_" + letter.decode())(body)
            self.last = letter + body

    def on_M(self, body):
        tag, value = body[:6], body[6:].lstrip(b"\x7f")
        ok = self.device.set_value(tag, value)
        self.answer(ok, b"M", tag + (b"06" if ok else b"15"), b"")

    def on_R(self, body):
        tag = body[:6]
        row = self.device.row(tag)
        value = row["Value"] if row else b""
        self.answer(row is not None, b"R", tag + value, tag + value.rjust(8, b"\x7f"))

    def on_G(self, body):
        dev = self.device
        if body == b"SFL":
            self.reply(b"\x06" + dev.config_csv() + b"\r")
        elif body == b"SNH":
            # The same frame is answered plain in ReadDeviceSn (after an INFTYP read) and framed
            # in Dorrovan.SDK2's DeviceConnect (after SFL); Dorrovan.SDK's sends it after SFL too and
            # can't be told apart from Dorrovan.SDK2 there: it gets the plain form with --legacy.
            if self.legacy or self.last == b"RINFTYP":
                self.reply(b"\x06" + dev.sn + b"\r")
            else:
                self.answer(True, b"G", dev.sn)
        elif body == b"CFN":
            self.answer(True, b"G", dev.set_names_text())
        elif body in (b"LIM", b"SUC"):
            self.reply(dev.image_reply(dev.shots if body == b"LIM" else dev.last_success))
        elif body == b"FAL":
            self.reply(dev.fal_reply())
        else:
            row = dev.row(body)
            self.answer(row is not None, b"G", row["Value"] if row else b"")

    def on_C(self, body):
        dev = self.device
        if body == b"CSMON":
            if not self.streaming:
                self.streaming = True
                threading.Thread(target=self.stream, daemon=True).start()
        elif body in (b"CSMOFF", b"AFSOFF", b"AUTOFF") or body.startswith(b"REGIP"):
            if body == b"CSMOFF":
                self.streaming = False
        elif body == b"PHTSHT":
            self.reply(dev.jpeg(dev.capture()))
        elif body == b"RAWIMG":
            self.reply(dev.image_reply(dev.capture()))
        elif body in (b"AFSON", b"AUTON"):
            self.reply(b"\x06C{" + self.auto(body == b"AFSON") + b"}\r")
        elif body.startswith(b"REMON") and body[5:].isdigit():
            self.push_port = int(body[5:])
            self.answer(True, b"C", body, b"")
        else:
            self.answer(False, b"C", body, b"")

    def auto(self, focus):
        """AFSON: the focus value (mean step between neighbours on the middle row) goes to INFFOC;
        AUTON: the exposure is scaled so the picture's mean grey comes to 128."""
        dev = self.device
        pixels, w, h = dev.picture(dev.capture())
        if focus:
            line = pixels[(h // 2) * w:(h // 2 + 1) * w]
            value = sum(abs(line[i + 1] - line[i]) for i in range(w - 1)) * 100 // max(1, w - 1)
            dev.row(b"INFFOC")["Value"] = b"%d" % value
            return b"INFFOC:%d" % value
        mean = sum(pixels[::97]) / len(pixels[::97]) or 1
        exposure = min(10000, max(10, int(int(dev.value(b"CAMEXP", b"400")) * 128 / mean)))
        dev.set_value(b"CAMEXP", b"%d" % exposure)
        return b"CAMEXP:%d" % exposure

    def on_D(self, body):
        tag, size = body, 0
        if self.legacy and len(body) > 4 and all(c in b"0123456789ABCDEFabcdef" for c in body[-4:]):
            tag, size = body[:-4], int(body[-4:], 16)
        if tag == b"ROM":
            if self.serial:
                self.ymodem()
            return  # over LAN the firmware follows as a STOR upload
        if tag == b"DCP":
            return  # gets the device ready for an upload; no answer
        self.answer(True, b"D", tag, b"")
        if self.legacy:
            value = self.read_exact(size, 3) if size else b""
        else:
            value = self.read_until_quiet(2, 0.1)
        ok = self.device.set_value(tag, value.rstrip(b"\x00"))
        self.answer(ok, b"D", tag, b"")

    def on_T(self, body):
        """A T command sets several values (tag + groups of key3, 2 hex digits of length, value)
        or, with no groups, reads the device file it names."""
        dev = self.device
        groups = self.groups(body[6:]) or self.groups(body[3:])
        if groups:
            done = []
            for key, value in groups:
                tag = body[:3] + key
                if dev.row(tag) is None:
                    tag = next((r["FullTag"] for r in dev.rows if r["FullTag"].endswith(key)), b"")
                if dev.set_value(tag, value):
                    done.append(tag + b"=" + value)
            self.answer(len(done) == len(groups), b"T", b";".join(done))
            return
        content = dev.load(body)
        self.answer(content is not None, b"T", content or b"")

    @staticmethod
    def groups(rest):
        """The (key, value) groups of a T command, or [] unless rest is made of them."""
        groups = []
        while rest:
            try:
                n = int(rest[3:5], 16)
            except ValueError:
                return []
            if len(rest) < 5 or n < 1 or len(rest) < 5 + n:
                return []
            groups.append((rest[:3], rest[5:5 + n]))
            rest = rest[5 + n:]
        return groups

    def on_W(self, body):
        self.device.save(body[:6], body[6:])
        self.answer(True, b"W", body[:6], b"")

    def stor(self, line):
        parts = line.split()
        try:
            name, size = parts[1], int(parts[2])
        except (IndexError, ValueError):
            self.send(b"451 bad STOR line\r\n")
            return
        if not 0 < size <= 100 * 1024 * 1024:
            self.send(b"451 size must be 1 byte to 100 MB\r\n")
            return
        self.send(b"150 ready for %d bytes\r\n" % size)
        try:
            data = self.read_exact(size, 10)
        except TimeoutError:
            self.buf.clear()
            self.send(b"451 transfer timed out\r\n")
            return
        self.device.save(name, data)
        self.send(b"226 transfer complete\r\n")

    def ymodem(self):
        """Serial firmware: asks with 'C' until block 0 comes, then takes 1 KB (STX) or 128-byte
        (SOH) blocks with CRC16, ACKs each, and saves the file when EOT and the closing block
        arrive."""
        for _ in range(20):
            self.send(b"C")
            if self.buf or self.fill(1.0):
                break
        else:
            return
        name, size, data = None, 0, bytearray()
        while True:
            head = self.read_exact(1, 12)
            if head == b"\x04":
                self.send(b"\x06")
                try:  # the closing block, not acknowledged
                    self.read_exact(132 if self.read_exact(1, 2) == b"\x01" else 1028, 2)
                except TimeoutError:
                    pass
                break
            if head not in (b"\x01", b"\x02"):
                self.buf.clear()
                return
            length = 128 if head == b"\x01" else 1024
            block = self.read_exact(length + 4, 12)
            n, inv, payload = block[0], block[1], block[2:2 + length]
            if n + inv != 255 or crc16(payload) != block[-2] << 8 | block[-1]:
                self.send(b"\x15")
                continue
            if name is None:
                fields = payload.split(b"\x00")
                name, size = fields[0], int(fields[1] or b"0")
                self.send(b"\x06C")
            else:
                data += payload
                self.send(b"\x06")
        if name:
            self.device.save(name, bytes(data[:size] if size else data))

    def trigger(self, on):
        """A trigger string: on takes and decodes a picture (Dorrovan.SDK over TCP gets it by UDP); off
        ends a running picture stream, which closes with END."""
        if on:
            shot = self.device.capture()
            if self.push_port:
                self.device.push(self.push_port, shot)
        elif self.streaming:
            self.ending, self.streaming = True, False

    def stream(self):
        """CSMON: pictures with their decoded text until CSMOFF; tagged RAW/MSG units when
        INFSLV is newer than V1.7.9, else bare WWWWHHHH pictures with the text in the trailer."""
        dev = self.device
        try:
            while self.streaming:
                shot = dev.capture()
                pixels, w, h = dev.picture(shot)
                text = dev.decode(shot)
                if dev.newer_than("V1.7.9"):
                    self.send(b"RAW%04d%04d" % (w, h) + pixels + dev.trailer(text)
                              + b"MSG%08d" % len(text) + text)
                else:
                    self.send(b"%04d%04d" % (w, h) + pixels + dev.trailer(text))
                time.sleep(0.1)
            if self.ending and dev.newer_than("V1.7.9"):
                self.send(b"END%08d" % 4 + b"TOFF")
        except (OSError, Closed):
            self.streaming = False
        self.ending = False


def serve_tcp(device, server):
    while True:
        conn, _ = server.accept()
        conn.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        threading.Thread(target=serve_client, args=(device, conn), daemon=True).start()


def serve_client(device, conn):
    session = Session(device, conn.fileno(), lambda: conn.recv(65536), conn.sendall, False)
    try:
        session.serve()
    except (Closed, OSError):
        pass
    finally:
        session.streaming = False
        conn.close()


def serve_pty(device, master, path):
    poller = select.poll()
    poller.register(master, select.POLLOUT)

    def write(data):
        view = memoryview(data)
        while view:
            events = poller.poll(2000)
            if not events or events[0][1] & (select.POLLHUP | select.POLLERR):
                return  # the opener has gone, or reads nothing: the rest is dropped
            try:
                view = view[os.write(master, view):]
            except BlockingIOError:
                pass

    def read():
        try:
            return os.read(master, 65536)
        except BlockingIOError:
            return None

    os.set_blocking(master, False)  # a write never waits for an opener that has gone
    session = Session(device, master, read, write, True)
    while True:
        try:
            session.serve()
        except (Closed, OSError):  # EIO: nobody has the pty open; wait for the next opener
            if session.used:  # drop what the last opener left unread, so the next sees none
                session.streaming = False
                time.sleep(0.02)
                fd = os.open(path, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
                termios.tcflush(fd, termios.TCIOFLUSH)
                os.close(fd)
            session.reset()
            time.sleep(0.05)


def serve_udp(device, sock):
    """The device search (02 4C 0D) is answered with 06 + name + 0D; a REGIP C frame sets the
    address when its first field names this device or is 0.0.0.0."""
    while True:
        data, addr = sock.recvfrom(2048)
        if data == b"\x02L\r":
            name = (device.value(b"INFNAM") or device.value(b"INFTYP"))[:12]
            sock.sendto(b"\x06" + name + b"\r", addr)
        elif data[:3] == b"\x02C\r" and b"REGIP" in data:
            fields = data[data.find(b"REGIP") + 5:].rstrip(b"\x03").split(b";")
            if len(fields) == 4 and fields[0] in (b"0.0.0.0", b"127.0.0.1", device.value(b"TRAIPA")):
                device.set_value(b"TRAIPA", fields[1])
                device.set_value(b"TRAMSK", fields[2])
        elif data[:1] == b"\x02" and data[-1:] == b"\r" and len(data[1:-1].split(b" ")) == 3:
            # Dorrovan.SDK's temporary address: 02 + "devIp ip mask" + 0D
            fields = data[1:-1].split(b" ")
            if fields[0] in (b"0.0.0.0", b"127.0.0.1", device.value(b"TRAIPA")):
                device.set_value(b"TRAIPA", fields[1])
                device.set_value(b"TRAMSK", fields[2])


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the Dorrovan reader.")
    parser.add_argument("--port", type=int, default=4096, help="TCP port (default 4096)")
    parser.add_argument("--udp-port", type=int, default=4096, help="UDP search port (default 4096)")
    parser.add_argument("--pty", action="store_true", help="also serve the device on a pty")
    parser.add_argument("--legacy", action="store_true",
                        help="answer Get requests plain, as the firmware that Dorrovan.SDK reads does")
    parser.add_argument("--exit-with-parent", action="store_true",
                        help="stop when the program that started it is gone (the tests use it)")
    parser.add_argument("--dir", default=os.path.join(tempfile.gettempdir(), "device-files"),
                        help="where uploads and files go (default <temp>/device-files)")
    args = parser.parse_args()
    device = Device(os.path.abspath(args.dir), args.legacy)
    threads = []
    if args.pty:
        master, slave = os.openpty()
        tty.setraw(slave)
        path = os.ttyname(slave)
        print("pty", path, flush=True)
        os.close(slave)
        threads.append(threading.Thread(target=serve_pty, args=(device, master, path), daemon=True))
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", args.port))
    server.listen(8)
    threads.append(threading.Thread(target=serve_tcp, args=(device, server), daemon=True))
    udp = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    try:
        udp.bind(("127.0.0.1", args.udp_port))
        threads.append(threading.Thread(target=serve_udp, args=(device, udp), daemon=True))
        udp_text = str(args.udp_port)
    except OSError as e:
        log("no UDP search on port", args.udp_port, e)
        udp_text = "none"
    print("listening tcp 127.0.0.1:%d udp %s" % (args.port, udp_text), flush=True)
    for t in threads:
        t.start()
    # Runs until killed, or with --exit-with-parent until the program that started it is gone (a
    # test host that exits without stopping it), so that no orphan keeps holding the ports.
    parent = os.getppid()
    try:
        while not args.exit_with_parent or os.getppid() == parent:
            time.sleep(0.5)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
