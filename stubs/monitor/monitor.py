#!/usr/bin/env python3
"""Device-monitoring service stand-in: a device simulator behind the service's HTTP API.

Every answer is computed from a data file of devices (devices.json beside this file, or the file
named second on the command line) and the request's time window.

    python3 stubs/monitor/monitor.py PORT [DEVICES.json]

Listens on 127.0.0.1:PORT. A property has a sample at every multiple of its period (local time),
whose value is the next one of the property's list of values; output runs at the device's output
per minute; the status durations come from the device's status.
"""
import json
import os
import secrets
import sys
import urllib.parse
from datetime import datetime, timedelta
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

TIME = "%Y-%m-%d %H:%M:%S"
EPOCH = datetime(1970, 1, 1)
TOKENS = {}


def load(path):
    with open(path, encoding="utf-8") as f:
        return json.load(f)["devices"]


def parse_time(text):
    return datetime.strptime(text.strip()[:19], TIME)


def window(body):
    """The request's [start, end) window, its end held at now."""
    start = body.get("startTime") or body.get("beginTime") or body.get("createStartTime")
    end = body.get("endTime") or body.get("createEndTime")
    start, end = parse_time(start), min(parse_time(end), datetime.now())
    return start, max(start, end)


def samples(prop, start, end):
    """(time, value) of each sample of the property in [start, end)."""
    period = int(prop["period"])
    first = -(-int((start - EPOCH).total_seconds()) // period)
    values = prop["values"]
    result = []
    n = first
    while EPOCH + timedelta(seconds=n * period) < end:
        result.append((EPOCH + timedelta(seconds=n * period), values[n % len(values)]))
        n += 1
    return result


def device_nos(body, *names):
    """The device numbers a request names, as a list, or None when it names none."""
    for name in names:
        value = body.get(name)
        if value:
            return [value] if isinstance(value, str) else list(value)
    return None


def status_times(device, start, end):
    seconds = (end - start).total_seconds()
    status = str(device["status"])
    offline = seconds if status == "1" else 0
    return {"onlineTime": seconds - offline, "offlineTime": offline,
            "standbyTime": seconds if status == "2" else 0,
            "runTime": seconds if status == "3" else 0}


class Monitor(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    devices = []

    def find(self, nos):
        return [d for d in self.devices if nos is None or d["no"] in nos]

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        raw = self.rfile.read(length).decode("utf-8")
        path = self.path.split("?")[0].rsplit("/", 1)[-1]
        try:
            if path == "findAccessToken":
                answer = self.access_token(dict(urllib.parse.parse_qsl(raw)))
            else:
                body = json.loads(raw or "{}")
                token = body.get("token") or body.get("accessToken")
                if TOKENS.get(token, datetime.min) < datetime.now():
                    answer = {"code": "401", "message": "token invalid or expired", "data": None}
                else:
                    handler = ENDPOINTS.get(path.replace("_v1", ""))
                    if handler is None:
                        self.send_error(404)
                        return
                    answer = {"code": "0", "message": "success", "data": handler(self, body)}
        except (KeyError, TypeError, ValueError) as e:
            answer = {"code": "500", "message": "bad request: %s" % e, "data": None}
        data = json.dumps(answer, ensure_ascii=False).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass

    def access_token(self, form):
        if not form.get("userName") or not form.get("password"):
            return {"code": "1", "message": "userName and password are required", "data": None}
        token = secrets.token_hex(16)
        expires = datetime.now() + timedelta(hours=2)
        TOKENS[token] = expires
        return {"code": "0", "message": "success",
                "data": {"token": token, "expirationTime": expires.strftime(TIME)}}

    def findDeviceList(self, body):
        return [{"no": d["no"], "name": d["name"], "area": d["area"], "status": str(d["status"])}
                for d in self.devices]

    def findDeviceStatusByNos(self, body):
        return [{"no": d["no"], "status": str(d["status"])} for d in self.find(device_nos(body, "nos", "noArr"))]

    def findProdByNosAndTime(self, body):
        start, end = window(body)
        minutes = (end - start).total_seconds() / 60
        return [{"no": d["no"], "prod": "%.1f" % (d["outputPerMinute"] * minutes)}
                for d in self.find(device_nos(body, "nos", "noArr"))]

    def findDeviceStatusTimeByNo(self, body):
        start, end = window(body)
        nos = device_nos(body, "no", "noArr")
        devices = self.find(nos) if nos else []
        return status_times(devices[0], start, end) if devices else None

    findDeviceStatusTimeByNosAndOperationMode = findDeviceStatusTimeByNo

    def findDevicePropCalc(self, body):
        start, end = window(body)
        wanted = [int(p) for p in body.get("propIds") or []]
        result = []
        for device in self.find([body["deviceNo"]]):
            for prop in device["props"]:
                if int(prop["propId"]) not in wanted:
                    continue
                values = [float(v) for _, v in samples(prop, start, end)]
                result.append({"propId": int(prop["propId"]), "count": len(values),
                               "min": min(values, default=0), "max": max(values, default=0),
                               "avg": sum(values) / len(values) if values else 0, "sum": sum(values)})
        return result

    def findAllDevicePropsDetailByTimeRange(self, body):
        start, end = window(body)
        wanted = [str(p) for p in body.get("basePropIds") or body.get("propIds") or []]
        result = []
        for device in self.find(device_nos(body, "deviceNos", "noArr")):
            props = []
            for prop in device["props"]:
                if str(prop["basePropId"]) in wanted:
                    datas = [{"value": v, "createTime": t.strftime(TIME), "happenTime": t.strftime(TIME)}
                             for t, v in samples(prop, start, end)]
                    props.append({"propName": prop["propName"], "basePropId": str(prop["basePropId"]), "datas": datas})
            result.append({"deviceNo": device["no"], "props": props})
        return result


ENDPOINTS = {name: getattr(Monitor, name) for name in (
    "findDeviceList", "findDeviceStatusByNos", "findProdByNosAndTime", "findDeviceStatusTimeByNo",
    "findDeviceStatusTimeByNosAndOperationMode", "findDevicePropCalc", "findAllDevicePropsDetailByTimeRange")}


def main():
    port = int(sys.argv[1])
    default = os.path.join(os.path.dirname(os.path.abspath(__file__)), "devices.json")
    Monitor.devices = load(sys.argv[2] if len(sys.argv) > 2 else default)
    ThreadingHTTPServer.request_queue_size = 64
    server = ThreadingHTTPServer(("127.0.0.1", port), Monitor)
    print("monitoring stand-in on http://127.0.0.1:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
