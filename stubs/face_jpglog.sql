-- Stand-in for the face-recognition terminal, a device that isn't here: the visitor log it leaves
-- in the tool's folder as image/<device id>/data/face_jpglog.db (here for device id D1). Its photos
-- lie in image/D1/temp/ under the flattened names (slashes turned into '@').
DROP TABLE IF EXISTS jpglog;
CREATE TABLE jpglog (
    m_id INTEGER PRIMARY KEY,
    m_name TEXT,
    m_jpgpath TEXT,
    m_date TEXT,
    m_time TEXT,
    m_temp TEXT,
    m_ismask TEXT
);
INSERT INTO jpglog VALUES (1, 'Alice', '2026/12/01/0001.jpg', '2026-12-01', '08:02:11', '36.5', '1');
INSERT INTO jpglog VALUES (2, 'Bob', '2026/12/01/0002.jpg', '2026-12-01', '08:15:40', '36.8', '0');
INSERT INTO jpglog VALUES (3, NULL, '2026/12/01/0003.jpg', '2026-12-01', '09:01:05', '37.1', '1');
