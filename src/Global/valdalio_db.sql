-- Schema der Produktionsdatenbank (valdalio_db.cs). Laden: mysql -u <user> -p <datenbank> < src/Global/valdalio_db.sql
CREATE TABLE IF NOT EXISTS test_protocol (
    id BIGINT AUTO_INCREMENT PRIMARY KEY,
    station_nr VARCHAR(28) NOT NULL,
    provider INT,
    auftrag VARCHAR(64),
    serial VARCHAR(64) NOT NULL,
    mac VARCHAR(28),
    info VARCHAR(255),
    dauer INT,
    start DATETIME,
    art INT,
    ok BOOLEAN NOT NULL,
    INDEX (serial, station_nr)
);
CREATE TABLE IF NOT EXISTS test_case (
    id BIGINT AUTO_INCREMENT PRIMARY KEY,
    protocol_id BIGINT NOT NULL REFERENCES test_protocol(id),
    nr INT NOT NULL,
    name VARCHAR(255) NOT NULL,
    ok BOOLEAN NOT NULL
);
CREATE TABLE IF NOT EXISTS constant (
    id BIGINT AUTO_INCREMENT PRIMARY KEY,
    name VARCHAR(64) NOT NULL UNIQUE
);
CREATE TABLE IF NOT EXISTS test_step (
    id BIGINT AUTO_INCREMENT PRIMARY KEY,
    case_id BIGINT NOT NULL REFERENCES test_case(id),
    nr INT NOT NULL,
    name VARCHAR(255) NOT NULL,
    constant_id BIGINT REFERENCES constant(id),
    ist VARCHAR(28),
    min VARCHAR(28),
    max VARCHAR(28)
);
CREATE TABLE IF NOT EXISTS produkt (
    serial VARCHAR(64) PRIMARY KEY,
    protocol_id BIGINT NOT NULL REFERENCES test_protocol(id),
    station_nr VARCHAR(28) NOT NULL,
    ok BOOLEAN NOT NULL
);
