#!/usr/bin/env python3
"""Stand-in for the board: the device side of the serial packet protocol.

It makes a pty pair, links LINK to the port end and answers the loader's
commands as SerialProduct and Product define them. Each command received is
one line on stdout.

    python3 stubs/sentry_device.py LINK [--version TEXT] [--product-id N] [--serial-number TEXT]
"""
import argparse
import os
import signal
import struct
import sys
import tty

DC1, DC2, DC3, DC4 = 0x11, 0x12, 0x13, 0x14
GET_VERSION, GET_SERIAL_NUMBER, GET_PRODUCT_ID = 0x01, 0x02, 0x72
SET_SERIAL_NUMBER, WRITE_FLASH_CODE, SET_PROGRAM_START = 0x89, 0xF1, 0xF2


def checksum(data):
    """Product.CheckSum: A is the running byte sum, B the sum of the A values."""
    a = b = 0
    for byte in data:
        a = (a + byte) & 0xFF
        b = (b + a) & 0xFF
    return bytes([a, b])


def frame(body):
    body += checksum(body)
    return bytes([DC1, DC2]) + body.replace(bytes([DC1]), bytes([DC1, DC4])) + bytes([DC1, DC3])


def log(text):
    print(text, flush=True)


class Board:
    def __init__(self, version, product_id, serial_number):
        self.version = version
        self.product_id = product_id
        self.serial_number = serial_number.encode("ascii")

    def answer(self, body):
        """The reply payload to one command, or None where the board stays silent."""
        if len(body) < 3 or checksum(body[:-2]) != body[-2:]:
            log("bad checksum: " + body.hex())
            return None
        command, payload = body[0], body[1:-2]
        if command == GET_VERSION:
            log("GET_VERSION")
            return self.version.encode("ascii")
        if command == GET_PRODUCT_ID:
            log("GET_PRODUCT_ID")
            return struct.pack("<H", self.product_id)
        if command == GET_SERIAL_NUMBER:
            log("GET_SERIAL_NUMBER")
            return self.serial_number
        if command == SET_SERIAL_NUMBER and len(payload) == 8:
            self.serial_number = payload
            log("SET_SERIAL_NUMBER " + payload.decode("ascii", "replace"))
            return b""
        if command == WRITE_FLASH_CODE and len(payload) >= 6:
            address, words = struct.unpack_from("<IH", payload)
            if len(payload) - 6 != 4 * words:
                log("WRITE_FLASH_CODE address=%d words=%d: %d bytes of words" % (address, words, len(payload) - 6))
                return None
            log("WRITE_FLASH_CODE address=%d words=%d" % (address, words))
            return b""
        if command == SET_PROGRAM_START and len(payload) == 4:
            log("SET_PROGRAM_START address=%d" % struct.unpack("<I", payload))
            return b""
        log("unknown command: " + body.hex())
        return None


def serve(fd, board):
    body, in_packet, dc1 = bytearray(), False, False
    while True:
        for byte in os.read(fd, 4096):
            if dc1:
                dc1 = False
                if byte == DC2:
                    body, in_packet = bytearray(), True
                elif in_packet and byte == DC4:
                    body.append(DC1)
                elif in_packet and byte == DC3:
                    in_packet = False
                    reply = board.answer(bytes(body))
                    if reply is not None:
                        os.write(fd, frame(bytes([body[0]]) + reply))
                else:
                    in_packet = False
            elif byte == DC1:
                dc1 = True
            elif in_packet:
                body.append(byte)


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the board on a pty.")
    parser.add_argument("link")
    parser.add_argument("--version", default="STANDIN 1.0")
    parser.add_argument("--product-id", type=int, default=1)
    parser.add_argument("--serial-number", default="00000000")
    args = parser.parse_args()

    master, port = os.openpty()
    tty.setraw(port)
    if os.path.islink(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(port), args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        log("ready: %s -> %s" % (args.link, os.ttyname(port)))
        serve(master, Board(args.version, args.product_id, args.serial_number))
    finally:
        os.remove(args.link)


if __name__ == "__main__":
    main()
