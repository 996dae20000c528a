CREATE TABLE [documents] (
    [id] BLOB NOT NULL PRIMARY KEY,
    [type_id] BLOB NOT NULL,
    [content] BLOB NOT NULL,
    [created_at] INTEGER NOT NULL,
    [updated_at] INTEGER NOT NULL
);
GO
CREATE INDEX [ix_documents_type_id] ON [documents] ([type_id], [id]);
GO
CREATE TABLE [relations] (
    [source_id] BLOB NOT NULL REFERENCES [documents] ([id]),
    [type_id] BLOB NOT NULL,
    [target_id] BLOB NOT NULL REFERENCES [documents] ([id]),
    PRIMARY KEY ([source_id], [type_id], [target_id])
);
GO
CREATE INDEX [ix_relations_target_id] ON [relations] ([target_id]);
GO
CREATE TABLE [hashes] (
    [document_id] BLOB NOT NULL REFERENCES [documents] ([id]),
    [value] INTEGER NOT NULL
);
GO
CREATE INDEX [ix_hashes_document_id] ON [hashes] ([document_id]);
GO
CREATE INDEX [ix_hashes_value] ON [hashes] ([value]);
GO
-- One row per document, kept after the document is deleted, so there is no foreign key.
CREATE TABLE [change_log] (
    [document_id] BLOB NOT NULL PRIMARY KEY,
    [operation] INTEGER NOT NULL,
    [timestamp] INTEGER NOT NULL
);
GO
CREATE TABLE [configuration] (
    [key] TEXT NOT NULL PRIMARY KEY,
    [value] BLOB
);
