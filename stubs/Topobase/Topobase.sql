-- Stand-in of the host's own tables: the document's data model codes and the state of its topologies.
CREATE TABLE TB_DM (CODE VARCHAR(20) NOT NULL);
CREATE TABLE TB_TOPOLOGY (NAME VARCHAR(30) NOT NULL PRIMARY KEY, INITIALIZED TINYINT NOT NULL);
