namespace EvreLin.PicasaSync
{
    /// <summary>
    /// The SQL Server Compact errors that PicasaSyncApp recovers from, by their HResult: a query on
    /// a table that does not exist (DB_E_NOTABLE), after which it creates the table.
    /// </summary>
    enum PICASA_SYNC_DB_ERROR
    {
        DB_EXCEPTION_TABLE_NONEXIST = -2147217865,
    }
}
