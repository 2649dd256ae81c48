/*
 * Keeps application data in a local SQLite file under the common application data folder and maps
 * entity classes to tables through reflection. The constructor first checks that the file opens
 * and can be queried, deletes it if not, then opens one long-lived connection and creates the
 * tables it needs. Every query and insert after that goes through that one shared connection.
 * Table DDL comes from an entity's declared properties and their key, identity and unique
 * attributes, and each newly created table gets a version row in the Metadata table. Reads yield
 * entities built from the data reader, and inserts bind each property value as a named parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Optimizer.Infrastructure.Attributes;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using ObriNo.Business.Models.Tables;

namespace DataStorageService
{
    /// <summary>
    /// Under MEF the NonShared policy gives each importer its own instance, so each one runs the
    /// file check and opens its own connection.
    /// </summary>
    [Export(typeof(ILocalDataStorageService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class LocalDataStorageService : ILocalDataStorageService
    {
        /// <summary>
        /// Full path of the SQLite file, built once in the constructor and used both to build the
        /// connection string and to create or delete the file itself.
        /// </summary>
        private readonly string datafilepath;
        private readonly ILogger logger;
        /// <summary>
        /// The single connection used by every table creation, read and insert; it is opened in the
        /// constructor and stays open for the object's lifetime.
        /// </summary>
        private SQLiteConnection connection;

        [ImportingConstructor]
        public LocalDataStorageService(ILoggingService loggingService)
        {
            // The logger is created first because the validation and reset steps below already log
            // through it.
            logger = loggingService.CreateLogger<LocalDataStorageService>();

            // The path is the common application data folder, then the assembly's company and
            // product names, then the file name; the directory is created during validation if it
            // is missing.
            datafilepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AssemblyHelpers.GetAssemblyCompanyName(), AssemblyHelpers.GetAssemblyProductName(),
                                        "userdata.db");

            // The steps run in a fixed order: validate the file, delete it if it is unusable, open
            // the shared connection, then create the tables, so the connection never points at a
            // file that is about to be removed.
            if (!ValidateStorageFile(BuildConnectionString(datafilepath)))
            {
                // After deletion the file is absent, and opening the connection below starts from
                // an empty database that InitStorage then fills with tables.
                ResetStorageFile(BuildConnectionString(datafilepath));
            }

            ConnectToDataBase(BuildConnectionString(datafilepath));
            InitStorage();
        }

        /// <summary>
        /// Connect to database at connection string.
        /// </summary>
        private void ConnectToDataBase(string connStr)
        {
            connection = new SQLiteConnection(connStr);
            connection.Open();

            logger.Debug("Connection open to file: {0}", connStr);
        }

        /// <summary>
        /// Closes any open connection and deletes the local data database file.
        /// </summary>
        private void ResetStorageFile(string connStr)
        {
            logger.Debug("Resetting Storage file: {0}", connStr);

            if (connection != null)
            {
                logger.Debug("Closing connection to database: {0}", connStr);
                connection.Dispose();
            }

            // check for and delete bad database file.
            if (File.Exists(datafilepath))
            {
                logger.Debug("Deleted bad database file: {0}", datafilepath);
                File.Delete(datafilepath);
            }
        }

        /// <summary>
        /// Builds SQLite connection string.
        /// </summary>
        private string BuildConnectionString(string filepath)
        {
            // Version=3 selects the SQLite 3 file format in the System.Data.SQLite connection
            // string.
            return string.Format("Data Source={0};Version=3", filepath);
        }

        /// <summary>
        /// Access the database with given connection to validate structure.
        /// </summary>
        private bool ValidateStructure(SQLiteConnection conn)
        {
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    // Reading sqlite_master forces SQLite to parse the file, so a damaged file or
                    // one that is not a database fails here instead of on the later open.
                    cmd.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name;";

                    using (var read = cmd.ExecuteReader())
                    {
                        read.Read();
                    }

                    // Reaching this line only means the query ran; the table names it returns are
                    // not compared with anything.
                    return true;
                }
            }
            catch (SQLiteException sqe)
            {
                logger.Error("Failed to access database.", sqe);
                return false;
            }
        }

        /// <summary>
        /// Access the database to validate structure.
        /// </summary>
        private bool ValidateStorageFile(string connStr)
        {
            try
            {
                // The directory must exist before the open, or SQLite cannot place the file there.
                CreateDirectoryIfNotExists(datafilepath);

                using (var conn = new SQLiteConnection(connStr))
                {
                    conn.Open();

                    // Returns false both when the open throws, which the catches below log, and
                    // when ValidateStructure reports a failed query.
                    return ValidateStructure(conn);
                }
            }
            catch (UnauthorizedAccessException uae)
            {
                logger.Error(string.Format("Failed to open database: {0}", connStr), uae);
            }
            catch (SQLiteException sqe)
            {
                logger.Error("Internal DBError.", sqe);
            }

            return false;
        }

        private void CreateDirectoryIfNotExists(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                // Throws rather than returning false, so a bad path escapes ValidateStorageFile,
                // which catches only access and SQLite errors.
                throw new ArgumentNullException("s", "Invalid file name.");
            }

            var directoryName = Path.GetDirectoryName(s);
            if (directoryName == null)
            {
                throw new ArgumentNullException("s", "Invalid directory name.");
            }

            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        /// Metadata has to be created first, because CreateTable inserts a version row into
        /// Metadata for every table it creates, including Whitelist.
        /// </summary>
        private void InitStorage() {
            this.CreateTable<Metadata>();
            this.CreateTable<Whitelist>();
        }

        private string CreateTableDdl<T>()
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();
            // DeclaredOnly leaves inherited properties out, so only properties declared on T
            // itself become columns.
            var members = typeof(T).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.CreateInstance);

            string primaryKey = string.Empty;
            List<string> uniqueKeys = new List<string>();

            foreach (PropertyInfo member in members)
            {
                string columnType = GetColumnType(member);

                // An Identity-generated property becomes a SQLite rowid alias, such as Id INTEGER
                // PRIMARY KEY AUTOINCREMENT, and so is excluded from the separate PRIMARY KEY
                // clause.
                if (HasAutoIncrementColumn(member)) {
                   columnType += " PRIMARY KEY AUTOINCREMENT";
                }

                columns.Add(member.Name, columnType);

                // set primary key, unless the column already is one
                if (HasPrimaryKeyColumn(member) && !HasAutoIncrementColumn(member))
                {
                    // When several properties carry the key attribute, the last one seen wins,
                    // since this assignment overwrites the earlier ones.
                    primaryKey = member.Name;
                }

                if (HasUniqueAttribute(member))
                {
                    uniqueKeys.Add(member.Name);
                }
            }

            var sb = new StringBuilder();
            sb.Append(string.Format("CREATE TABLE IF NOT EXISTS {0} (", typeof(T).Name));

            // add column names to sql
            foreach (var column in columns)
            {
                // Every column is written with a trailing comma, and the steps below either remove
                // that comma or follow it with a constraint.
                sb.Append(string.Format("{0} {1},", column.Key, column.Value));
            }

            // without primary key or unique fields the trailing comma is removed,
            // otherwise the primary key and unique constraints are appended.
            if (!string.IsNullOrEmpty(primaryKey))
            {
                sb.Append(string.Format(" PRIMARY KEY({0})", primaryKey));
            }
            else if (!uniqueKeys.Any())
            {
                // Example: with no key and no unique columns, "CREATE TABLE IF NOT EXISTS T (A
                // TEXT,B INTEGER," is cut back to "...B INTEGER" before ");" closes it.
                sb.Length--;
            }

            if (uniqueKeys.Any())
            {
                if (!string.IsNullOrEmpty(primaryKey))
                {
                    sb.Append(", ");
                }

                // Example: with an identity Id and a unique Name this gives "(Id INTEGER PRIMARY
                // KEY AUTOINCREMENT,Name TEXT,CONSTRAINT unq1 UNIQUE (Name));". All unique
                // properties together form one composite constraint.
                sb.Append(string.Format("CONSTRAINT unq1 UNIQUE ({0})",
                                        string.Join(", ", uniqueKeys)));
            }

            sb.Append(");");

            return sb.ToString();
        }

        /// <summary>
        /// Attempts to create a table named by type T. If the table exists or was created sucessfully it will return true. 
        /// In the case of table creation it will also create metadata entry for the table layout.
        /// </summary>
        private bool CreateTable<T>()
        {
            try
            {
                // The DDL is built before the existence check because its text is also hashed into
                // the version row written after creation.
                string ddl = CreateTableDdl<T>();

                try
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = string.Format("SELECT count(*) FROM sqlite_master WHERE type='table' AND name='{0}';",
                                                        typeof(T).Name);
                        // An existing table returns at once, so its version row is neither written
                        // again nor compared with the current DDL.
                        if (int.Parse(cmd.ExecuteScalar().ToString()) == 1)
                        {
                            return true;
                        }
                    }
                }
                catch (SQLiteException)
                {
                    // A failed check is only logged, and creation still goes ahead; IF NOT EXISTS
                    // in the DDL keeps that from failing on a table that is already there.
                    logger.Error(string.Format("Failed to check if table {0} exists.", typeof(T).Name));
                }

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = ddl;
                    // The Insert call below catches its own SQLite errors and returns false, and
                    // that result is ignored here, so a missing version row still gives true.
                    cmd.ExecuteNonQuery();

                    // write metadata entry for table version
                    this.Insert(new Metadata()
                    {
                        Name = typeof(T).FullName + "#Version",
                        Value = BitConverter.ToString(Hasher.Sha256(Encoding.UTF8.GetBytes(ddl))).Replace("-", string.Empty)
                    });

                    return true;
                }
            }
            catch (SQLiteException sqe)
            {
                logger.Error("Failed to create table - Check your table and try again.", sqe);
            }

            return false;
        }

        private bool HasPrimaryKeyColumn(PropertyInfo property)
        {
            // Only KeyAttribute from DataAnnotations counts; Column or other mapping attributes
            // are not looked at.
            object attr = Attribute.GetCustomAttribute(property, typeof(KeyAttribute));
            return attr is KeyAttribute;
        }

        private bool HasAutoIncrementColumn(PropertyInfo property)
        {
            DatabaseGeneratedAttribute attr = Attribute.GetCustomAttribute(property, typeof(DatabaseGeneratedAttribute)) as DatabaseGeneratedAttribute;

            if (attr == null)
            {
                return false;
            }

            // Only the Identity option sets autoincrement; Computed or None give a plain column.
            return attr.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity;
        }

        private string GetColumnType(PropertyInfo property)
        {
            string columnType;
            // Types are compared exactly, so a nullable int such as int? matches no branch and
            // falls into the final BLOB case.
            if (property.PropertyType == typeof(string))
            {
                columnType = "TEXT";
            }
            else if (property.PropertyType == typeof(int) ||
                     property.PropertyType == typeof(long) ||
                     property.PropertyType == typeof(uint) ||
                     property.PropertyType == typeof(ulong) ||
                     property.PropertyType == typeof(short) ||
                     property.PropertyType == typeof(ushort))
            {
                columnType = "INTEGER";
            }
            else if (property.PropertyType == typeof(decimal) ||
                     property.PropertyType == typeof(bool) ||
                     property.PropertyType == typeof(DateTime))
            {
                // decimal, bool and DateTime get NUMERIC affinity, and SQLite stores each value
                // according to what the provider binds.
                columnType = "NUMERIC";
            }
            else if (property.PropertyType == typeof(byte[]))
            {
                columnType = "BLOB";
            }
            else if (property.PropertyType == typeof(float) ||
                     property.PropertyType == typeof(double))
            {
                columnType = "REAL";
            }
            else
            {
                // Any type not listed, such as enums, Guid or nested objects, falls back to BLOB.
                columnType = "BLOB";
            }

            return columnType;
        }

        private bool HasUniqueAttribute(PropertyInfo property)
        {
            object attr = Attribute.GetCustomAttribute(property, typeof(UniqueAttribute));
            return attr is UniqueAttribute;
        }

        /// <summary>
        /// Gets all rows from the given table.
        /// </summary>
        public IEnumerable<TEntity> GetAll<TEntity>() where TEntity : class, new()
        {
            // The table name is the class's short name, the same one CreateTableDdl uses in CREATE
            // TABLE.
            var tableName = typeof(TEntity).Name;
            using (var cmd = connection.CreateCommand())
            {
                // Because of yield, this query runs only when the caller starts enumerating, on
                // the shared connection.
                cmd.CommandText = string.Format("SELECT * FROM '{0}'", tableName);
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Each entity is built by a constructor that takes the reader, found at
                        // run time; a type without one fails here when enumerated, not at compile
                        // time.
                        yield return (TEntity)Activator.CreateInstance(typeof(TEntity), reader);
                    }
                }
            }
        }

        /// <summary>
        /// Only predicates of the form w =&gt; w.Section == value on Whitelist are handled, and
        /// they are turned into a parameterized query instead of being run in memory.
        /// </summary>
        public IEnumerable<TEntity> FindMatchingEntities<TEntity>(Expression<Func<TEntity, bool>> predicate) where TEntity : class
        {
            ParameterExpression lambdaParam = predicate.Parameters.First();

            // The cast throws InvalidCastException for any body that is not a binary expression,
            // such as a method call or a bare bool member.
            var binaryExpression = (BinaryExpression)predicate.Body;

            // Example: for w => w.Section == s the left side prints as "w.Section", and removing
            // "w." leaves "Section".
            var param = binaryExpression.Left.ToString().Replace(lambdaParam.Name + ".", string.Empty);
            if (param != "Section" || typeof(TEntity) != typeof(Whitelist))
            {
                throw new ArgumentOutOfRangeException("predicate", "Can Only compare Whitelist Section in this build.");
            }

            // The right side is compiled and invoked, so a captured local or a constant both give
            // the section string; ToList reads all rows before returning.
            return this.GetEntriesFromWhitelist((string)Expression.Lambda(binaryExpression.Right).Compile().DynamicInvoke()).ToList() as IEnumerable<TEntity>;
        }

        public IEnumerable<Whitelist> GetEntriesFromWhitelist(string sectionName)
        {
            logger.Debug("GetEntriesFromWhitelist @Section {0}", sectionName);
            using (var cmd = connection.CreateCommand())
            {
                // The section value is bound as @Section and never pasted into the SQL text.
                cmd.CommandText = string.Format("SELECT * from {0} WHERE Section = @Section;",
                                                typeof(Whitelist).Name);
                cmd.Parameters.AddWithValue("@Section", sectionName);
                cmd.Prepare();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var whitelist = new Whitelist(reader);
                        logger.Debug("Reading row... {0}", whitelist.Section);
                        // Rows are produced lazily, so the reader stays open on the shared
                        // connection until enumeration ends or the enumerator is disposed.
                        yield return whitelist;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the value a field of the type holds before assignment: 0 for int, false for bool,
        /// and null for reference types.
        /// </summary>
        private static object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Converts the given entity into a list of columns to parameter names.
        /// </summary>
        private Dictionary<String, object> GetEntityPropertiesAndValues<TEntity>(TEntity entity)
            where TEntity : class
        {
            var dict = new Dictionary<String, Object>();
            var type = entity.GetType();
            // Unlike CreateTableDdl, this includes inherited public properties as well as declared
            // ones.
            PropertyInfo[] props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo property in props)
            {
                var name = property.Name;
                var value = property.GetValue(entity);

                // A key still at its default is left out so the database fills it in; an int key
                // of 0 is skipped, while a key of 5 is inserted as given.
                if (HasPrimaryKeyColumn(property) && value.Equals(GetDefault(property.PropertyType)))
                {
                    continue;
                }

                dict.Add(name, value);
            }

            return dict;
        }

        /// <summary>
        /// Always returns false, whatever the key.
        /// </summary>
        public bool Delete<TEntity>(object key) where TEntity : class
        {
            return false;
        }

        /// <summary>
        ///   inserts an entity into the equivalent table.
        /// </summary>
        public bool Insert<TEntity>(TEntity entity) where TEntity : class
        {
            var dict = GetEntityPropertiesAndValues(entity);

            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    // Example: a Metadata with Name and Value gives "INSERT INTO 'Metadata'(Name,
                    // Value) VALUES(@Name, @Value);", with column and parameter names taken from
                    // the same dictionary keys.
                    cmd.CommandText = string.Format("INSERT INTO '{0}'({1}) VALUES(@{2});",
                                                    typeof(TEntity).Name,
                                                    string.Join(", ", dict.Keys),
                                                    string.Join(", @", dict.Keys));

                    foreach (var pair in dict)
                    {
                        cmd.Parameters.AddWithValue("@" + pair.Key, pair.Value);
                    }

                    cmd.Prepare();
                    // True when at least one row was inserted; SQLite errors are logged and give
                    // false instead of being thrown.
                    return cmd.ExecuteNonQuery() != 0;
                }
            }
            catch (SQLiteException e)
            {
                logger.Error("Failed to insert entity.", e);
            }

            return false;
        }

        private static IEnumerable<String> GetColumnNames<T>(Expression<Func<T, bool>> predicate)
        {

            var members = GetMemberExpressions(predicate.Body);
            if (!members.Any())
            {
                // Throws when the predicate has no property or field access anywhere, for example
                // x => true.
                throw new ArgumentException("Not reducible to a Member Access", "predicate");
            }

            // Member expressions are yielded lazily, so this name list is built again each time it
            // is enumerated.
            return members.Select(m => m.Member.Name);
        }

        private static IEnumerable<MemberExpression> GetMemberExpressions(Expression body)
        {
            // A breadth-first walk with a queue: each member access found is yielded without
            // looking inside it, so x.A.B gives only the outer B.
            var candidates = new Queue<Expression>(new[] { body });
            while (candidates.Count > 0)
            {
                var expr = candidates.Dequeue();
                if (expr is MemberExpression)
                {
                    yield return expr as MemberExpression;
                }
                else if (expr is UnaryExpression)
                {
                    // Unary nodes such as Not or Convert are looked through, so a member wrapped
                    // in a cast is still found.
                    candidates.Enqueue(((UnaryExpression)expr).Operand);
                } else if (expr is BinaryExpression)
                {
                    var expression = expr as BinaryExpression;
                    candidates.Enqueue(expression.Left);
                    candidates.Enqueue(expression.Right);
                }
                else if (expr is MethodCallExpression)
                {
                    var methodExpr = expr as MethodCallExpression;
                    foreach (var argument in methodExpr.Arguments)
                    {
                        // Only a method call's arguments are followed, not the object it is called
                        // on, so s.StartsWith(x.Name) yields Name and misses s.
                        candidates.Enqueue(argument);
                    }
                }
                else if (expr is LambdaExpression)
                {
                    // Constants, parameters and any node kinds not listed here are dropped and
                    // yield nothing.
                    candidates.Enqueue(((LambdaExpression)expr).Body);
                }
            }
        }
    }
}
