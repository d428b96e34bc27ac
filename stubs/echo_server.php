<?php
// Stand-in for the TCP server that SelsaLin's ETcpClient talks to; the project holds none.
// Sends every frame (4-byte little-endian length, then that many bytes) back framed the same way.
// Run: php stubs/echo_server.php PORT   (listens on 127.0.0.1:PORT)
$server = stream_socket_server('tcp://127.0.0.1:' . $argv[1], $errno, $errstr) or exit("$errstr\n");
$clients = [];
$bufs = [];
while (true) {
	$read = $clients;
	$read[] = $server;
	$write = $except = null;
	stream_select($read, $write, $except, null);
	foreach ($read as $s) {
		if ($s === $server) {
			$c = stream_socket_accept($server);
			$clients[(int)$c] = $c;
			$bufs[(int)$c] = '';
			continue;
		}
		$data = fread($s, 65536);
		if ($data === '' || $data === false) {
			fclose($s);
			unset($clients[(int)$s], $bufs[(int)$s]);
			continue;
		}
		$b = $bufs[(int)$s] . $data;
		while (strlen($b) >= 4 && strlen($b) >= ($n = 4 + unpack('V', $b)[1])) {
			fwrite($s, substr($b, 0, $n));
			$b = substr($b, $n);
		}
		$bufs[(int)$s] = $b;
	}
}
