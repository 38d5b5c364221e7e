#!/usr/bin/env python3
"""Stand-in for the battery internal-resistance tester: a device on a pseudo-terminal.

It answers the serial protocol that DORVOTIA speaks (JSON objects, one per line from the app) from its
own state: the records of a data file, which packet 5 really clears, and the language of the table head,
which packet 9 switches. The pseudo-terminal is linked as /dev/ttyUSB0 (which Mono's GetPortNames
lists) and as /DEV/TTYUSB0 (the upper-cased name that ConnectForm opens). Each packet received is
printed as "RX <json>".
"""
import argparse
import json
import os
import select
import signal
import sys
import time
import tty

HEAD_NAMES = {
    "CH": ["组号", "列表号", "时间", "内阻", "电压", "温度", "比较器", "评估"],
    "EN": ["Group", "List", "Time", "Internal Resistance", "Voltage", "Temperature", "Comparator", "Assessment"],
}


class Device:
    def __init__(self, args, fd):
        with open(args.data, encoding="utf-8") as data:
            state = json.load(data)
        self.args = args
        self.fd = fd
        self.name = state["DevName"]
        self.version = state["DevVer"]
        self.capacity = state["TotalRec"]
        self.records = state["Records"]
        self.language = "CH"

    def send(self, packet):
        data = (json.dumps(packet, ensure_ascii=False, separators=(",", ":")) + "\r\n").encode("utf-8")
        if packet["PkgID"] == self.args.bad_frame:
            self.args.bad_frame = None
            data = b'{"PkgID":}' + data
        os.write(self.fd, data)

    def handle(self, packet):
        pkg_id = packet.get("PkgID")
        if pkg_id == 0:
            info = {"PkgID": 1, "DevName": self.name, "DevVer": self.version, "Mode": self.args.mode,
                    "TotalRec": self.capacity, "Used": len(self.records), "BaudRate": self.args.baud}
            if self.args.chart_param:
                info["ChartParam"] = self.args.chart_param
            self.send(info)
            if not self.args.no_head:
                names = HEAD_NAMES[self.language]
                self.send({"PkgID": 7, "Displays": [{"item": str(i + 1), "name": n} for i, n in enumerate(names)]})
        elif pkg_id == 2:
            for record in self.records:
                self.send(dict({"PkgID": 3}, **record))
                time.sleep(0.005)
            self.send({"PkgID": 4})
        elif pkg_id == 5:
            self.records = []
            self.send({"PkgID": 6})
        elif pkg_id == 9:
            self.language = "EN" if packet.get("Language") == "EN" else "CH"


def link(target, name):
    os.makedirs(os.path.dirname(name), exist_ok=True)
    if os.path.lexists(name):
        os.remove(name)
    os.symlink(target, name)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--mode", type=int, default=2, help="Mode reported in packet 1 (1 or 2)")
    parser.add_argument("--chart-param", default="IR", help="ChartParam reported in packet 1 (empty: none)")
    parser.add_argument("--baud", type=int, default=115200, help="BaudRate reported in packet 1")
    parser.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "records.json"))
    parser.add_argument("--link", default="/dev/ttyUSB0", help="Port name; its upper-cased form is linked too")
    parser.add_argument("--no-head", action="store_true", help="Never send packet 7 (the table head)")
    parser.add_argument("--bad-frame", type=int, help="Send a malformed frame just before the first packet of this PkgID, in one write")
    parser.add_argument("--silent", action="store_true", help="Answer nothing")
    args = parser.parse_args()

    master, slave = os.openpty()
    tty.setraw(slave)
    names = [args.link, args.link.upper()]
    for name in names:
        link(os.ttyname(slave), name)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    device = Device(args, master)
    print("READY", args.link, flush=True)
    buffer = b""
    try:
        while True:
            select.select([master], [], [])
            buffer += os.read(master, 4096)
            while b"\n" in buffer:
                line, buffer = buffer.split(b"\n", 1)
                text = line.decode("utf-8", "replace").strip()
                if not text:
                    continue
                print("RX", text, flush=True)
                if not args.silent:
                    device.handle(json.loads(text))
    finally:
        for name in names:
            if os.path.islink(name):
                os.remove(name)


if __name__ == "__main__":
    main()
