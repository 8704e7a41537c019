#!/usr/bin/env python3
"""Stand-in for the device (a DMA-3 valve amplifier, as the shipped definition describes it) on a pty.

It is NOT a rebuild of the device firmware: it answers the program's serial protocol on its end of a
socat pty pair, and computes every answer from its own state and the request. Its identity and its
value tables (normal and mirror) come from the shipped device definition (src/Files/DMA-3.DEF);
display values, status lamps and the oscilloscope come from its own signals; it keeps an error log,
calibration results and what a firmware update sent it. App activation (@activ) is always refused.

Usage: device.py --port <its pty end> [--def <DEF file>] [--type T --version V --serial S] [--app N] [--trace]
(--type/--version present an identity that is not in the definition, for "new device found").
"""
import argparse
import math
import os
import re
import select
import time
import tty

EOL = "\n\r"
SWIVEL_ID = "101"          # parameter that takes the swivel setpoint in mV (answer of "o ?")
VERSION_ADR = 0x08020200   # version text in a firmware file (SRecordFile.ADR_VERSSTRING)


def read_def(path):
    """Konfig lines and parameter lines of a device definition, as the program reads them."""
    with open(path, encoding="utf-8-sig") as f:
        text = f.read().replace("\r", "").replace("\t", "")
    lines = [re.sub(r"//.*", "", l) for l in text.split("\n")]
    sections = "\n".join(l for l in lines if l.strip()).split("@")
    konfigs = [l.replace(">", ";").split(";") for l in sections[1].split("\n") if l.strip()]
    params = {}
    for line in sections[2].split("\n")[1:]:
        f = [x.strip() for x in line.split(";")]
        if len(f) > 9 and f[0].isdigit() and f[1] != "PWD":
            params[f[0]] = {"name": f[1], "row": f[2], "col": f[3], "fmt": f[4], "min": f[6],
                            "max": f[7], "value": f[9], "controls": f[12] if len(f) > 12 else ""}
    return konfigs, params


def raw_value(value, fmt):
    """The raw number the device holds for a value in the form the definition (and the edit) shows."""
    v = value.strip().lower().replace(",", ".")
    try:
        fmt = int(fmt)
        if v in ("off", "on"):
            return "1" if v == "on" else "0"
        if fmt in (11, 12, 13):                          # 14-bit hex, 3FFF = 10.0
            return "%04X" % (int(round(float(v) / 10.0 * 16383)) & 0xFFFF)
        decimals = {1: 1, 41: 1, 2: 2, 42: 2, 3: 3, 18: 3, 43: 3, 58: 3, 4: 4, 44: 4, 59: 4}.get(fmt, 0)
        return str(int(round(float(v) * 10 ** decimals)))
    except ValueError:
        return "0"


class Device:
    def __init__(self, fd, args):
        self.fd, self.trace = fd, args.trace
        konfigs, self.params = read_def(args.defpath)
        k = konfigs[args.konfig] + [""] * 14
        self.type = args.type or (k[8].split(",")[0].strip() or k[1].strip())
        self.version = (args.version or k[4].strip()).replace("*", "a")
        serial = args.serial or k[3].strip()
        self.serial = serial if serial.isdigit() else "1000"
        self.oszimode = int(k[2].strip() or "2")
        self.leds = (k[6].strip() + "-" * 16)[:16]
        self.opmode = k[7].strip() or "95"
        self.dummy = k[5].strip()[:6] or "0,01"
        # the firmware names the hardware generation: DMA-3 units run DMA-2(A) firmware, DAC-5
        # units DAC-4(A) (the program groups DMA-3, DMA-2a, DAC-4a and DAC-5 together)
        self.fwtype = {"DMA-3": "DMA-2(A)", "DAC-5": "DAC-4(A)"}.get(self.type, self.type)
        self.app = args.app
        m = re.match(r"(\d+)[,.](\d\d)", self.version)
        self.fw = {"version": "%d.%s" % (int(m.group(1)), m.group(2)) if m else self.version,
                   "stamp": time.localtime(os.path.getmtime(args.defpath)), "records": None}
        self.values = {i: raw_value(p["value"], p["fmt"]) for i, p in self.params.items()}
        self.mirror = dict(self.values)
        self.t0 = time.time()
        self.rx = ""                     # command line being received
        self.state = "cmd"               # cmd, terminal, info_key, prog_yn, reboot_yn, boot, boot_yn, rec
        self.pending = []                # (time, text) waiting to be sent
        self.out = b""                   # due output the pty has not taken yet
        self.locked = False              # enable locked internally ("o lock")
        self.released = False            # enable released by "o unlock" in this PC session
        self.swivel_mv = None
        self.errlog = []
        self.err_episode = None
        self.scope = None                # oscilloscope: {"rate", "ids", "next", "start", "alive"}
        self.boot_until = 0              # restarting after a firmware update: no answer until then
        self.log_event(0, 0)             # power on
        hi, lo = (self.fw["version"].split(".") + ["0"])[:2]
        self.log_event(100 + int(lo[:2] or 0), 41)  # firmware version, low part then high part
        self.log_event(100 + int(hi or 0), 40)

    # ---------- output ----------
    def send(self, text, delay=0.0):
        self.pending.append((time.time() + delay, text))
        self.pending.sort(key=lambda p: p[0])

    def flush(self):
        now = time.time()
        while self.pending and self.pending[0][0] <= now:
            text = self.pending.pop(0)[1]
            if self.trace:
                print("tx", repr(text), flush=True)
            self.out = (self.out + text.encode("latin-1"))[-65536:]
        if self.out:
            try:
                self.out = self.out[os.write(self.fd, self.out):]
            except BlockingIOError:
                pass
            except OSError:
                self.out = b""           # the program's end is gone: dropped

    # ---------- signals and status ----------
    def signal(self, pid, t):
        """Signal of a monitor value, 0..1 of its full scale."""
        n = int(pid)
        period = 2.0 + n % 5
        return 0.5 + 0.35 * math.sin(2 * math.pi * t / period + n) + 0.1 * math.sin(2 * math.pi * t * 7 / period)

    def monitor_raw(self, pid, t, stream):
        p = self.params.get(pid, {"fmt": "13", "max": "16383"})
        s = self.signal(pid, t)
        fmt = int(p["fmt"]) if p["fmt"].isdigit() else 13
        try:
            top = float(p["max"].replace(",", "."))
        except ValueError:
            top = 10.0
        if fmt >= 40 or fmt in ((17, 21) if stream else (17, 18, 19, 21)):
            return "%04d" % int(s * top)
        return "%04X" % int(s * min(top, 10.0) / 10.0 * 16383)          # 3FFF = 10.0

    def status(self, t):
        """Inputs, outputs and error number (computed from the time and the enable state)."""
        step = int(t / 1.5)
        inputs = (0x04 << (step % 4)) | (0x02 if step % 6 < 3 else 0x01) | (0x1000 << (step % 3))
        if step % 5 == 0:
            inputs |= 0x80
        if self.released and not self.locked:
            inputs |= 0x40
        outputs = (0x01 if step % 4 == 1 else 0) | (0x04 if step % 3 == 2 else 0)
        err = 0
        cycle = int(t // 45)
        if t % 45 >= 40 and not self.released:          # now and then a fault, 5 s long
            err = 1 + cycle % 5
            outputs |= 0x02
            if self.err_episode != cycle:
                self.err_episode = cycle
                self.log_event(err, 1 + cycle % 3)
        return inputs, outputs, err

    def log_event(self, number, action):
        lt = time.localtime()
        self.errlog.append("a1;%s;%s;%d;%d;" % (time.strftime("%H%M%S", lt), time.strftime("%d%m%y", lt), number, action))
        del self.errlog[:-30]

    # ---------- parameters ----------
    def param_line(self, pid, value, mirror):
        p = self.params.get(pid, {"name": "X", "col": "0", "row": "0", "fmt": "0", "min": "0", "max": "0"})
        rest = ";%s;%s;%s;%s;%s;%s;%s;" % (p["col"], p["row"], value, mirror, p["fmt"], p["min"], p["max"])
        head = "g%s;a%s;" % (pid, pid)
        return head + p["name"][:max(1, 49 - len(head) - len(rest))] + rest

    def is_monitor(self, pid):
        p = self.params.get(pid)
        return p is not None and p["name"].upper().startswith("D")

    # ---------- commands ----------
    def command(self, line):
        cmd = line.strip()
        t = time.time() - self.t0
        words = cmd.split()
        if cmd == "":
            return
        if cmd == "@pcon":
            self.state, self.released = "cmd", False
            return self.send("@pcon" + EOL)
        if cmd == "@pcoff":
            self.state = "cmd"
            return
        if cmd == "@id":
            ident = "@id>%s>%d>%s>%s>%s>%s>%s" % (self.type, self.oszimode, self.serial, self.version,
                                                  self.dummy, self.leds, self.opmode)
            return self.send(ident[:49] + EOL)
        if cmd == "@eid":
            return self.send("@eid>" + self.type + EOL)
        if cmd == "@termon":
            self.send("@termon" + EOL)
            self.state = "terminal"
            return
        if cmd.startswith("@Baud"):
            if len(words) > 1:
                self.send("yxc" + EOL, 0.1)
            return
        if cmd == "@info":
            return self.info()
        if cmd.startswith("@activ "):
            # licence check: no code is ever accepted, the app stays inactive
            return self.send(("@activ %s: error, code refused" % cmd[7:].strip())[:49] + EOL)
        if cmd == "@prog":
            self.state = "prog_yn"
            return self.send("@prog" + EOL + "program download (y/n)")
        if cmd == "g9998":
            i, o, e = self.status(t)
            return self.send("g9998;a9998;%04X;%04X;%04X;0;0;0;0;0;" % (i, o, e) + EOL)
        if cmd == "g9999":
            out = ["g9999", "P<id>;NAME;COL;ROW;VALUE;MIRROR;FORMAT;MIN;MAX"]
            for pid, p in sorted(self.params.items(), key=lambda x: int(x[0])):
                if p["fmt"].isdigit() and int(p["fmt"]) < 100:
                    out.append(("P%s;%s;%s;%s;%s;%s;%s;%s;%s" % (pid, p["name"], p["col"], p["row"], self.values[pid], self.mirror[pid],
                                                                p["fmt"], raw_value(p["min"], p["fmt"]), raw_value(p["max"], p["fmt"])))[:79])
            return self.send(EOL.join(out) + EOL)
        if cmd == "g9988":
            return self.send(EOL.join(["g9988"] + self.errlog) + EOL)
        if cmd == "c9988":
            self.errlog = []
            return self.send("c9988 ok" + EOL)
        m = re.match(r"^([sm])(\d+)=(.*)$", cmd)
        if m:
            return self.write(m.group(1), m.group(2), m.group(3))
        m = re.match(r"^g(\d+)$", cmd)
        if m:
            pid = m.group(1)
            if self.is_monitor(pid):
                v = self.monitor_raw(pid, t, False)
                return self.send(self.param_line(pid, v, v) + EOL)
            return self.send(self.param_line(pid, self.values.get(pid, "0"), self.mirror.get(pid, "0")) + EOL)
        if len(words) == 3 and words[0] == "s" and words[1] in ("9990", "9991"):
            return self.send(cmd + " ok" + EOL)
        if len(words) == 3 and words[0] == "s" and words[1].isdigit() and words[2].isdigit():
            return self.calibrate(words[1], int(words[2]))
        if words[0] == "o" and len(words) == 2:
            if words[1] == "?":
                return self.send("#ABGL lock=%d a101=%s\r\n" % (self.locked, SWIVEL_ID))
            if words[1] in ("lock", "unlock"):
                self.locked = words[1] == "lock"
                self.released = not self.locked
                return self.send("#LOC %s\r\n" % ("on" if self.locked else "off"))
        if words[0] in ("c", "d") and all(w.isdigit() for w in words[1:]) and len(words) > 1:
            ids = words[2:] if words[0] == "c" else words[1:]
            ids = [i for i in ids if i == "9998" or i in self.params][:8]
            rate = max(int(words[1]), 1) if words[0] == "c" else 0
            self.scope = {"rate": rate, "ids": ids, "next": None, "start": time.time(), "alive": time.time()}
            return self.send((cmd + ";a;" + "".join(i + ";" for i in ids))[:98] + EOL)
        if cmd == "b" and self.scope:
            self.send("b ok" + EOL)
            self.scope.update(start=time.time(), next=time.time(), alive=time.time())
            return
        if cmd == "t":
            if self.scope:
                self.scope["alive"] = time.time()
            return
        if cmd == "q":
            self.scope = None
            return
        if cmd == "r" and self.scope:
            return self.send(self.scope_line("r") + EOL)
        return self.send(cmd + " ?" + EOL)

    def write(self, kind, pid, value):
        if pid == SWIVEL_ID and kind == "s":
            if self.locked:
                return self.send("#0005" + EOL)
            self.swivel_mv = int(value) if re.match(r"^-?\d+$", value) else 0
        (self.mirror if kind == "m" else self.values)[pid] = value
        delay = 0.3 if pid == self.opmode else 0.0      # EEPROM write of the operating mode
        self.send("%s%s=%s ok" % (kind, pid, value) + EOL, delay)

    def calibrate(self, pid, step):
        """Calibration step: progress lines, then ok, warn or fail by the position reached."""
        calib = sorted((i for i, p in self.params.items() if "CALIBDATA" in p["controls"].upper()), key=int)
        caliok = [i for i, p in self.params.items() if "CALIBOK" in p["controls"].upper()]
        if step == 1:
            for i in caliok:
                self.values[i] = "0"
        if self.swivel_mv is not None:
            target = 5.0 + self.swivel_mv / 2000.0
        else:
            target = [0.5, 9.5, 5.0, 2.5, 7.5][(step - 1) % 5]
        self.send("s %s %d" % (pid, step) + EOL)
        for k in range(1, 6):
            self.send("Abgleich: %.3f" % (target * k / 5) + EOL, 0.3 * k)
        if 0.2 <= target <= 9.8:
            if calib:
                self.values[calib[(step - 1) % len(calib)]] = str(int(round(target * 1000)))
            if step >= 4:                # the sets the calibration values belong to ("<CALIBOK id>&<bit>")
                bits = 0
                for i in calib:
                    for bit in re.findall(r"&(\d+)", self.params[i]["controls"]):
                        bits |= int(bit)
                for i in caliok:
                    self.values[i] = str(bits or 1)
            self.send("ok" + EOL, 1.8)
        elif -0.2 <= target <= 10.2:
            self.send("Abgleich: W%d" % step + EOL + "warn" + EOL, 1.8)
        else:
            self.send("Abgleich: F%d" % step + EOL + "fail" + EOL, 1.8)

    def info(self):
        fw = self.fw
        lines = ["File info STM32 firmware", "Type: " + self.fwtype, "Version: " + fw["version"],
                 "Date: " + time.strftime("%Y-%m-%d", fw["stamp"]), "Time: " + time.strftime("%H:%M", fw["stamp"]),
                 "App : %d" % self.app, "Activ: 0", "Interface: USB"]
        if fw["records"] is not None:
            lines.append("Update: %d records received" % fw["records"])
        lines.append("Press any key to finish")
        self.send(EOL.join(lines) + EOL)
        self.state = "info_key"

    def scope_line(self, head, due=None):
        """due: the sample time the line stands for (a streamed line); a read takes the present."""
        due = due or time.time()
        t, now = due - self.scope["start"], due - self.t0
        fill = " " if self.oszimode == 2 else ""      # OsziMode 2: the program drops each value's last character
        vals = []
        for i in self.scope["ids"]:
            v = "%04X" % self.status(now)[0] if i == "9998" else self.monitor_raw(i, now, True)
            vals.append(v + fill)
        # time stamp: 16-bit counter of 2.048 ms ticks (the program multiplies it by 2.048 to get ms)
        return "%s;%X;%s;" % (head, int(t * 1000 / 2.048) & 0xFFFF, ";".join(vals))

    # ---------- firmware update (bootloader of the new protocol, CPU target) ----------
    def record(self, line):
        line = line.strip()
        if not line:
            return
        ok = re.match(r"^S[0-9]([0-9A-Fa-f]{2})+$", line) is not None
        if ok:
            data = bytes.fromhex(line[2:])
            ok = len(data) == data[0] + 1 and (sum(data[:-1]) ^ 0xFF) & 0xFF == data[-1]
        if not ok:
            self.state = "cmd"
            return self.send(EOL + "error: record %d invalid" % (self.received + 1) + EOL)
        self.received += 1
        if line[1] == "3":
            adr = int(line[4:12], 16)
            for k, b in enumerate(data[5:-1]):
                self.image[adr + k] = b
        if line[1] in "789":
            version, adr = "", VERSION_ADR
            while self.image.get(adr, 0) and len(version) < 32:
                version, adr = version + chr(self.image[adr]), adr + 1
            version = version.strip()
            self.fw = {"version": version or self.fw["version"], "stamp": time.localtime(), "records": self.received}
            self.send(EOL + "program download finish" + EOL + "restart system" + EOL)
            self.state = "cmd"
            self.boot_until = time.time() + 1.5

    # ---------- input ----------
    def feed(self, data):
        for ch in data.decode("latin-1"):
            if time.time() < self.boot_until:
                continue                 # restarting
            st = self.state
            if st == "info_key":
                self.state = "cmd"
            elif st == "prog_yn":
                self.state = "reboot_yn" if ch == "y" else "cmd"
                if ch == "y":
                    self.send("y" + EOL + "reboot the system (y/n)")
            elif st == "reboot_yn":
                self.state = "boot" if ch == "y" else "cmd"
                if ch == "y":
                    self.send("y" + EOL + "restart" + EOL)
                    self.boot_until = time.time() + 0.5
            elif st == "boot":
                if ch == "#":
                    self.state = "boot_yn"
                    self.send(EOL + "ST flash bootloader" + EOL + "interface: USB" + EOL + "erase flash (y/n)")
            elif st == "boot_yn":
                if ch == "y":
                    self.state, self.received, self.image, self.rx = "rec", 0, {}, ""
                    self.send(EOL + "erase")
                    for k in range(1, 9):
                        self.send(".", 0.12 * k)
                    self.send(EOL + ">rec:", 1.1)
                elif ch == "n":
                    self.state = "cmd"
                    self.send(EOL + "nothing erased" + EOL)
            elif st == "rec":
                if ch in "\r\n":
                    self.record(self.rx)
                    self.rx = ""
                else:
                    self.rx += ch
            elif ch == "\r":
                line, self.rx = self.rx, ""
                if st == "terminal":
                    self.send(EOL)
                if self.trace:
                    print("rx", repr(line), flush=True)
                self.command(line)
            elif ch == "\n":
                pass
            elif st == "terminal" and ch == "\b":
                if self.rx:
                    self.rx = self.rx[:-1]
                    self.send("\b \b")
            else:
                self.rx = (self.rx + ch)[-200:]
                if st == "terminal":
                    self.send(ch)

    def tick(self):
        sc = self.scope
        if sc and sc["next"] is not None:
            now = time.time()
            if now - sc["alive"] > 3.0:
                self.scope = None        # no keep-alive any more: stop streaming
                return
            while sc["next"] <= now:
                self.send(" " + self.scope_line("a", sc["next"]) + "\r\n")
                sc["next"] += sc["rate"] / 1000.0
                if now - sc["next"] > 1.0:
                    sc["next"] = now


def main():
    here = os.path.dirname(os.path.abspath(__file__))
    ap = argparse.ArgumentParser(description="Stand-in for the device on a pty (not its firmware).")
    ap.add_argument("--port", required=True, help="the stand-in's end of the socat pty pair")
    ap.add_argument("--def", dest="defpath", default=os.path.join(here, "..", "src", "Files", "DMA-3.DEF"))
    ap.add_argument("--konfig", type=int, default=0, help="konfig line of the definition to be")
    ap.add_argument("--type", help="present this type instead of the definition's")
    ap.add_argument("--version", help="present this version instead of the definition's, e.g. 9,99a")
    ap.add_argument("--serial", help="present this serial number instead of the definition's")
    ap.add_argument("--app", type=int, default=3, help="app number the firmware reports in @info")
    ap.add_argument("--trace", action="store_true")
    args = ap.parse_args()
    fd = os.open(args.port, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
    tty.setraw(fd)
    dev = Device(fd, args)
    while True:
        r, _, _ = select.select([fd], [], [], 0.005)
        if r:
            try:
                data = os.read(fd, 4096)
            except (BlockingIOError, OSError):
                data = b""
                time.sleep(0.05)
            if data:
                dev.feed(data)
        dev.tick()
        dev.flush()


if __name__ == "__main__":
    main()
