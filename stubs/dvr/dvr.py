#!/usr/bin/python3
# Stand-in of a shop's DVR (a device): an RTSP server on this machine, with a user and a password, serving each
# camera channel as a live test picture with the DVR's clock burnt in. Playback URLs (with a start and end time in
# their query) are answered from the same live source, since a stand-in keeps no recordings.
# Uses Debian's GStreamer RTSP server (gir1.2-gst-rtsp-server-1.0, gstreamer1.0-plugins-{base,good,ugly}, python3-gi).
# Usage: dvr.py [--port 8554] [--user admin] [--password dvr12345] [--channels 4]
import argparse, gi, os
gi.require_version("Gst", "1.0")
gi.require_version("GstRtspServer", "1.0")
from gi.repository import Gst, GstRtspServer, GLib

p = argparse.ArgumentParser()
p.add_argument("--host", default="127.0.0.1")
p.add_argument("--port", default="8554")
p.add_argument("--user", default="admin")
p.add_argument("--password", default="dvr12345")
p.add_argument("--channels", type=int, default=4)
a = p.parse_args()

os.environ["TZ"] = "UTC-1"  # the recorder keeps the shops' time, UTC+1 (POSIX counts west), whatever the machine's zone
Gst.init(None)
server = GstRtspServer.RTSPServer()
server.set_address(a.host)
server.set_service(a.port)

auth = GstRtspServer.RTSPAuth()
token = GstRtspServer.RTSPToken()
token.set_string("media.factory.role", "viewer")
auth.add_basic(GstRtspServer.RTSPAuth.make_basic(a.user, a.password), token)
server.set_auth(auth)

mounts = server.get_mount_points()
for ch in range(1, a.channels + 1):
    factory = GstRtspServer.RTSPMediaFactory()
    factory.set_launch(
        f"( videotestsrc is-live=true pattern={ch % 20} ! video/x-raw,width=640,height=360,framerate=15/1 "
        f"! clockoverlay time-format=\"%Y-%m-%d %H:%M:%S\" ! videoconvert ! x264enc tune=zerolatency speed-preset=ultrafast key-int-max=15 "
        f"! rtph264pay name=pay0 pt=96 )")
    factory.set_shared(True)
    perm = GstRtspServer.RTSPPermissions()
    perm.add_permission_for_role("viewer", "media.factory.access", True)
    perm.add_permission_for_role("viewer", "media.factory.construct", True)
    factory.set_permissions(perm)
    # Hikvision-style live and playback paths, Dahua-style paths, and a plain one per channel.
    for path in (f"/Streaming/Channels/{ch}01", f"/Streaming/tracks/{ch}01", f"/cam/realmonitor", f"/cam/playback", f"/ch{ch}"):
        if path.startswith("/cam/") and ch != 1:
            continue
        mounts.add_factory(path, factory)

server.attach(None)
print(f"stand-in DVR on rtsp://{a.host}:{a.port} ({a.channels} channels, user {a.user})", flush=True)
GLib.MainLoop().run()
