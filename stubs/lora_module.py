#!/usr/bin/env python3
# Stand-in for the LoRa radio module (a device), used to run the configuration tool here.
# It makes a pty, links its slave as the given /dev/ttyUSB* path and answers like the module:
# data mode echoes bytes back; "+++" -> "a", "a" -> "ok" enters config mode, where
# "AT+KEY\r\n" queries and "AT+KEY=value\r\n" sets stored values.
# Usage: lora_module.py /dev/ttyUSB0 [--model LR401|L100] [--no-sim] [--wmode FP|BRD|MS]
#                       [--refuse KEY]...
import argparse, os, signal, sys, tty

ap = argparse.ArgumentParser(description="LoRa module stand-in on a pty")
ap.add_argument("path")
ap.add_argument("--model", default="LR401", choices=["LR401", "L100"])
ap.add_argument("--no-sim", action="store_true")
ap.add_argument("--wmode", default="FP", choices=["FP", "BRD", "MS"])
ap.add_argument("--refuse", action="append", default=[], metavar="KEY",
                help="answer a set of KEY with the CMD_FORMAT error")
opt = ap.parse_args()
refused = {k.upper() for k in opt.refuse}

FACTORY = {
    "UART1": "115200,8,1,NONE", "UARTTL1": "50,1024", "CACHE1": "OFF", "ECHO": "OFF",
    "BOOTINFO": "LoRa module ready", "BOOTINFOEN": "ON", "ADDR": "0", "WMODE": opt.wmode,
    "TMODE": "MASTER", "CHMODE": "SW", "CH": "0", "SPEED": "3",
    "FREQ": "470000000,200000", "RETRANS": "1000,3", "KEY": "1234567890ABCDEF",
}
DEV_ID = ("EV" + opt.model + "A1B2C3D4E5F60718293A")[:20]  # exactly 20 chars, no '+'
ICCID = "" if opt.no_sim else "89860012345678901234"
READ_ONLY = {  # queried only; a set of these is a format error
    "DEVINFO": lambda: ("MODULE:%s\r\n+VER:V1.2.0\r\n+KEY:OK\r\n+SN:2024051700001\r\n"
                        "+HW:V1.0\r\n+ID:%s\r\n" % (opt.model, DEV_ID)),
    "ICCID": lambda: "+ICCID:%s\r\n" % ICCID,
    "CGATT": lambda: "+CGATT:%s\r\n" % ("0" if opt.no_sim else "1"),
}
OK, ERR = b"\r\nOK\r\n", b"\r\n+ERROR:CMD_FORMAT\r\n"


class Module:
    def __init__(self):
        self.params = dict(FACTORY)
        self.data_mode()

    def data_mode(self):
        self.mode, self.line = "data", b""

    def feed(self, chunk):
        """Return the reply to one chunk read from the line."""
        if self.mode == "config":
            if chunk == b"+++":  # a module already in config mode does not answer "+++"
                return b""
            self.line += chunk
            out = b""
            while b"\r\n" in self.line:
                cmd, self.line = self.line.split(b"\r\n", 1)
                out += self.command(cmd.decode("latin-1"))
            return out
        if self.mode == "sent_a":
            if chunk == b"a":
                self.mode, self.line = "config", b""
                return b"ok"
            self.mode = "data"
        if chunk == b"+++":
            self.mode = "sent_a"
            return b"a"
        return chunk  # data mode: echo, as a peer would

    def command(self, cmd):
        if not cmd.startswith("AT+"):
            return ERR
        key, is_set, value = cmd[3:].partition("=")
        key = key.upper()
        if is_set and value == "":
            return ERR
        if key in ("EXIT", "REBOOT", "RSTCFG"):
            if key == "RSTCFG":
                self.params = dict(FACTORY)
            self.data_mode()
            return OK
        if key in READ_ONLY and not is_set:
            return ("\r\n" + READ_ONLY[key]()).encode("latin-1") + OK
        if key not in self.params:
            return ERR
        if is_set:
            if key in refused:
                return ERR
            self.params[key] = value
            return OK
        return ("\r\n+%s:%s\r\n" % (key, self.params[key])).encode("latin-1") + OK


def remove_link():
    if os.path.islink(opt.path):
        os.unlink(opt.path)


def main():
    master, slave = os.openpty()
    tty.setraw(slave)  # the slave stays open here too, so reads never hit EIO between users
    if os.path.lexists(opt.path):
        if not os.path.islink(opt.path):
            sys.exit("%s exists and is not a symlink; not replacing it" % opt.path)
        os.unlink(opt.path)
    os.symlink(os.ttyname(slave), opt.path)
    signal.signal(signal.SIGTERM, lambda *a: sys.exit(0))
    module = Module()
    try:
        print("ready", opt.path, flush=True)
        while True:
            chunk = os.read(master, 4096)
            reply = module.feed(chunk)
            if reply:
                os.write(master, reply)
    except KeyboardInterrupt:
        pass
    finally:
        remove_link()


if __name__ == "__main__":
    main()
