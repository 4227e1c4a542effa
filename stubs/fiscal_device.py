#!/usr/bin/env python3
"""Stand-in for the fiscal printer, for machines without a serial device.

It makes a pseudo-terminal, links it as COM<port> in the working folder (Mono's SerialPort
opens "COM3" as the path ./COM3) and answers the frames that fprwin sends:
  start byte (0xAA, or 0x02), 6-byte serial (not in the "?" query), command, 2 checksum bytes, 0x0A.
Each frame gets ACK (NACK when its checksum is wrong), the serial, 2 checksum bytes and 0x0A.
After 'z' (close the receipt) it also sends the receipt line: start byte, serial, 'c',
the receipt number in 12 bytes, 2 checksum bytes, 0x0A; the number goes up by one each receipt.
Each command received is written to standard output, one a line, Cyrillic decoded from the
device's table (0x80 = А ... 0xBF = я). Open the port with stubs/ioctl_shim.so preloaded.
"""
import argparse
import os
import pty
import signal
import sys
import tty

ACK, NACK = 0x06, 0x15
OEM_CYRILLIC = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдежзийклмнопрстуфхцчшщъыьэюя"


def checksum(data):
    x = 0
    for b in data:
        x ^= b
    return bytes([(x >> 4) | 0x30, (x & 0xF) | 0x30])


def frame(data):
    return data + checksum(data) + b"\n"


def text(cmd):
    return "".join(OEM_CYRILLIC[b - 0x80] if 0x80 <= b < 0xC0 else chr(b) if 0x20 <= b < 0x7F
                   else "\\x%02x" % b for b in cmd)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=1, help="links the device as COM<port>")
    parser.add_argument("--serial", default="DT0001", help="the device's 6-character serial")
    parser.add_argument("--only-02", action="store_true", help="answer only frames starting with 0x02")
    args = parser.parse_args()
    serial = args.serial.encode("ascii")
    if len(serial) != 6:
        parser.error("the serial must have 6 characters")

    master, slave = pty.openpty()  # the slave stays open here, so a closing client is no hang-up
    tty.setraw(slave)
    link = "COM%d" % args.port
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    markers = b"\x02" if args.only_02 else b"\xaa\x02"
    number = 1
    buf = b""
    try:
        while True:
            buf += os.read(master, 4096)
            while b"\n" in buf:
                data, buf = buf.split(b"\n", 1)
                if len(data) < 4 or data[0] not in markers:
                    continue
                if checksum(data[:-2]) != data[-2:]:
                    os.write(master, frame(bytes([NACK]) + serial))
                    continue
                cmd = data[1:-2] if data[1:-2] == b"?" else data[7:-2]
                print(text(cmd), flush=True)
                os.write(master, frame(bytes([ACK]) + serial))
                if cmd == b"z":
                    os.write(master, frame(data[:1] + serial + b"c" + b"%11d " % number))
                    number += 1
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
