<?php
// Stand-in for the PHP web service that SelsaLin's PHPService client talks to; the project does
// not hold the real one. Run it with php-cli's built-in server:
//   php -S 127.0.0.1:PORT stubs/phpservice.php
// Data lives in SQLite (PDO); the database file is PHPSERVICE_DB, by default in the temp folder.
// Answer: fields joined by '~'; inside a field '\' is '\\', ';' is '\;' and '~' is '\~'.

function esc($s)
{
	return str_replace(['\\', ';', '~'], ['\\\\', '\\;', '\\~'], (string)$s);
}

function post($name)
{
	return isset($_POST[$name]) ? $_POST[$name] : '';
}

try {
	$db = new PDO('sqlite:' . (getenv('PHPSERVICE_DB') ?: sys_get_temp_dir() . '/phpservice.sqlite'));
	$db->setAttribute(PDO::ATTR_ERRMODE, PDO::ERRMODE_EXCEPTION);
	$db->exec('create table if not exists logins (login text primary key, pass text)');

	if (post('reg') == '1') {
		$ins = $db->prepare('insert or ignore into logins (login, pass) values (?, ?)');
		$ins->execute([post('l'), post('pn')]);
		exit($ins->rowCount() ? 'REGIST_OK~' : 'LOGIN_EXIST~');
	}
	$find = $db->prepare('select count(*) from logins where login = ? and pass = ?');
	$find->execute([post('l'), post('p')]);
	if ($find->fetchColumn() == 0) {
		exit('NOT_LOGIN~');
	}
	if (post('reg') == '2') {
		$db->prepare('update logins set pass = ? where login = ?')->execute([post('pn'), post('l')]);
		exit('CHANGE_PASS_OK~');
	}

	// The client names its parameters ?0, ?1, ...; each is bound by name as :p0, :p1, ...
	try {
		$sql = post('sql');
		$st = $db->prepare(preg_replace('/\?(\d+)/', ':p$1', $sql));
		preg_match_all('/\?(\d+)/', $sql, $m);
		foreach (array_unique($m[1]) as $i) {
			$st->bindValue(':p' . $i, post('prm' . $i));
		}
		$st->execute();
	} catch (PDOException $e) {
		exit('DONE~ERROR_SQL~' . esc($e->getMessage()));
	}
	if (post('rdr') != '1') {
		exit('DONE~DONE~');
	}
	$rows = $st->fetchAll(PDO::FETCH_ASSOC);
	if (!$rows) {
		exit('DONE~DONE~NOT_DATA');
	}
	$out = ['DONE', 'DONE', implode(';', array_map('esc', array_keys($rows[0])))];
	foreach ($rows as $row) {
		$out[] = implode(';', array_map('esc', $row));
	}
	echo implode('~', $out);
} catch (Throwable $e) {
	echo 'ERROR~' . esc($e->getMessage());
}
