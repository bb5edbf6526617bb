// Stand-in for the SourceSafe automation server (SourceSafeTypeLib), a Windows COM server that can't
// run on these machines. It keeps one database per srcsafe.ini path in memory for the life of the
// process, and has only the members that VSSLibrary calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceSafeTypeLib
{
    public enum VSSITEM_TYPE
    {
        VSSITEM_PROJECT = 0,
        VSSITEM_FILE = 1
    }

    public interface VSSDatabase
    {
        void Open(string SrcSafeIni, string Username, string Password);
        VSSItem get_VSSItem(string Spec, bool Deleted);
        void AddUser(string User, string Password, bool ReadOnly);
        VSSUser get_User(string Name);
        /// <summary>
        /// This is a plain list here, while the real server exposes its users through its own
        /// VSSUsers collection object.
        /// </summary>
        List<VSSUser> Users { get; }
        string SrcSafeIni { get; }
        string DatabaseName { get; }
        string Username { get; }
        string CurrentProject { get; set; }
        int DefaultProjectRights { get; set; }
        bool ProjectRightsEnabled { get; set; }
    }

    public interface IVSSItems : IEnumerable
    {
        int Count { get; }
    }

    class ItemList : List<VSSItem>, IVSSItems
    {
    }

    /// <summary>
    /// One location of an item in the project tree. Shared locations of a file hold the same History.
    /// </summary>
    class Node
    {
        public string Name;
        public string LocalSpec;
        public int Type;
        public bool Deleted;
        public Node Parent;
        public History History = new History();
        public readonly List<Node> Children = new List<Node>();

        public static Node New(string Name, int Type, string Username, string Comment, byte[] Content)
        {
            Node node = new Node { Name = Name, Type = Type };
            node.History.Links.Add(node);
            node.History.Add("Created", Username, Comment, Content);
            return node;
        }
    }

    class History
    {
        public readonly List<VSSVersion> Versions = new List<VSSVersion>();
        public readonly List<VSSCheckout> Checkouts = new List<VSSCheckout>();
        public readonly List<Node> Links = new List<Node>();
        public bool Binary;

        public VSSVersion Add(string Action, string Username, string Comment, byte[] Content)
        {
            VSSVersion version = new VSSVersion
            {
                VersionNumber = Versions.Count + 1, Username = Username, Date = DateTime.Now,
                Action = Action, Comment = Comment ?? "", Content = Content
            };
            Versions.Add(version);
            return version;
        }
    }

    class Database
    {
        public readonly Node Root = Node.New("", 0, "Admin", "", null);
        public readonly List<VSSUser> Users = new List<VSSUser>();
        public int DefaultProjectRights = 15;
        public bool ProjectRightsEnabled;

        public Database()
        {
            Users.Add(new VSSUser(this, "Admin", "", false));
        }

        public VSSUser FindUser(string Name)
        {
            return Users.Find(u => u.Name.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class VSSDatabaseClass : VSSDatabase
    {
        static readonly Dictionary<string, Database> Databases = new Dictionary<string, Database>();

        Database db;
        VSSUser user;
        string ini, name, current;

        T IfOpen<T>(T Value)
        {
            if (db == null) throw new InvalidOperationException("The database is not open");
            return Value;
        }

        Database Db => IfOpen(db);

        public void Open(string SrcSafeIni, string Username, string Password)
        {
            string key = Path.GetFullPath(SrcSafeIni);
            if (!File.Exists(key)) throw new FileNotFoundException("srcsafe.ini not found", SrcSafeIni);
            Database found;
            if (!Databases.TryGetValue(key, out found)) Databases[key] = found = new Database();
            VSSUser opened = found.FindUser(Username);
            if (opened == null || opened.password != Password)
                throw new UnauthorizedAccessException("Invalid user name or password");
            name = "";
            foreach (string line in File.ReadAllLines(key))
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0].Trim() == "Database_Name") name = pair[1].Trim();
            }
            db = found;
            user = opened;
            ini = SrcSafeIni;
            current = "$/";
        }

        public VSSItem get_VSSItem(string Spec, bool Deleted)
        {
            Node node = Db.Root;
            if (!Spec.StartsWith("$/")) throw NotFound();
            string path = Spec.Substring(2);
            if (path.EndsWith("/")) path = path.Substring(0, path.Length - 1);
            if (path.Length > 0)
                foreach (string part in path.Split('/'))
                {
                    node = node.Children.Find(c => c.Name.Equals(part, StringComparison.OrdinalIgnoreCase));
                    if (node == null || (node.Deleted && !Deleted)) throw NotFound();
                }
            return new VSSItem(this, node, 0);
        }

        internal static Exception NotFound()
        {
            // This stub uses one plain Exception for every not-found case, whereas errors from the
            // real server reach .NET as COMException objects carrying the server's error code.
            return new Exception("File or project not found");
        }

        public void AddUser(string User, string Password, bool ReadOnly)
        {
            if (Db.FindUser(User) != null) throw new ArgumentException("User already exists: " + User);
            Db.Users.Add(new VSSUser(Db, User, Password, ReadOnly));
        }

        public VSSUser get_User(string Name)
        {
            return Db.FindUser(Name) ?? throw new ArgumentException("User not found: " + Name);
        }

        public List<VSSUser> Users => new List<VSSUser>(Db.Users);
        public string SrcSafeIni => IfOpen(ini);
        public string DatabaseName => IfOpen(name);
        public string Username => IfOpen(user).Name;

        public string CurrentProject
        {
            get { return IfOpen(current); }
            set
            {
                VSSItem item = get_VSSItem(value, false);
                if (item.Type != (int)VSSITEM_TYPE.VSSITEM_PROJECT) throw NotFound();
                current = item.Spec;
            }
        }

        public int DefaultProjectRights
        {
            get { return Db.DefaultProjectRights; }
            set { Db.DefaultProjectRights = value; }
        }

        public bool ProjectRightsEnabled
        {
            get { return Db.ProjectRightsEnabled; }
            set { Db.ProjectRightsEnabled = value; }
        }
    }

    /// <summary>
    /// An item at one location, either at its newest version (version 0) or at one old version.
    /// </summary>
    public class VSSItem
    {
        readonly VSSDatabaseClass db;
        readonly Node node;
        readonly int version;

        internal VSSItem(VSSDatabaseClass db, Node node, int version)
        {
            this.db = db;
            this.node = node;
            this.version = version;
        }

        History history => node.History;
        VSSVersion Current => history.Versions[VersionNumber - 1];

        public string Name
        {
            get { return node.Name; }
            set
            {
                if (node.Parent != null) CheckName(node.Parent, value, node);
                node.Name = value;
            }
        }

        public string Spec => node.Parent == null ? "$/" : Parent.Spec.TrimEnd('/') + "/" + node.Name;
        public VSSItem Parent => node.Parent == null ? null : new VSSItem(db, node.Parent, 0);
        public int Type => node.Type;
        public int VersionNumber => version == 0 ? history.Versions.Count : version;

        public bool Deleted
        {
            get { return node.Deleted; }
            set { node.Deleted = value; }
        }

        public bool Binary
        {
            get { return history.Binary; }
            set { history.Binary = value; }
        }

        /// <summary>
        /// The working folder. Unset, it is the parent's joined with this item's name.
        /// </summary>
        public string LocalSpec
        {
            get
            {
                if (node.LocalSpec != null) return node.LocalSpec;
                string parent = node.Parent == null ? "" : Parent.LocalSpec;
                return parent.Length == 0 ? "" : Path.Combine(parent, node.Name);
            }
            set { node.LocalSpec = value; }
        }

        static void CheckName(Node Project, string Name, Node Self)
        {
            if (Project.Type != (int)VSSITEM_TYPE.VSSITEM_PROJECT) throw new InvalidOperationException("Not a project");
            if (Name.Length == 0 || Name.Contains("/")) throw new ArgumentException("Invalid name: " + Name);
            if (Project.Children.Exists(c => c != Self && c.Name.Equals(Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("An item with the name " + Name + " already exists");
        }

        static void Place(Node Project, Node Child)
        {
            CheckName(Project, Child.Name, null);
            Child.Parent = Project;
            Project.Children.Add(Child);
        }

        public void Destroy()
        {
            node.Parent.Children.Remove(node);
            history.Links.Remove(node);
        }

        public IVSSItems get_Items(bool IncludeDeleted)
        {
            ItemList items = new ItemList();
            foreach (Node child in node.Children.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
                if (IncludeDeleted || !child.Deleted) items.Add(new VSSItem(db, child, 0));
            return items;
        }

        public IVSSItems Links
        {
            get
            {
                ItemList items = new ItemList();
                items.AddRange(history.Links.Select(link => new VSSItem(db, link, 0)));
                return items;
            }
        }

        public void NewSubproject(string Name, string Comment)
        {
            Place(node, Node.New(Name, (int)VSSITEM_TYPE.VSSITEM_PROJECT, db.Username, Comment, null));
        }

        /// <summary>
        /// Flags is ignored here and in every other member of this stub that takes it, while the
        /// real server reads such flags for options like recursion or whether to write the local
        /// copy.
        /// </summary>
        public void Add(string Local, string Comment, int Flags)
        {
            byte[] content = File.ReadAllBytes(Local);
            Node file = Node.New(Path.GetFileName(Local), (int)VSSITEM_TYPE.VSSITEM_FILE, db.Username, Comment, content);
            file.History.Binary = Array.IndexOf(content, (byte)0) >= 0;
            Place(node, file);
        }

        public void Move(VSSItem NewParent)
        {
            if (node.Type != (int)VSSITEM_TYPE.VSSITEM_PROJECT) throw new InvalidOperationException("Only projects can be moved");
            for (Node p = NewParent.node; p != null; p = p.Parent)
                if (p == node) throw new InvalidOperationException("A project can't be moved into itself");
            CheckName(NewParent.node, node.Name, null);
            node.Parent.Children.Remove(node);
            Place(NewParent.node, node);
        }

        public void Label(string Label, string Comment)
        {
            VSSVersion labeled = history.Add("Labeled", db.Username, "", Current.Content);
            labeled.Label = Label;
            labeled.LabelComment = Comment ?? "";
        }

        public List<VSSVersion> get_Versions(int Flags)
        {
            List<VSSVersion> versions = new List<VSSVersion>();
            for (int i = history.Versions.Count - 1; i >= 0; i--)
                versions.Add(history.Versions[i].For(new VSSItem(db, node, i + 1)));
            return versions;
        }

        public VSSItem get_Version(int Version)
        {
            if (Version < 1 || Version > history.Versions.Count) throw new ArgumentException("Version not found: " + Version);
            return new VSSItem(db, node, Version);
        }

        public VSSItem get_Version(string Label)
        {
            VSSVersion labeled = history.Versions.LastOrDefault(v => v.Label == Label);
            if (labeled == null) throw new ArgumentException("Label not found: " + Label);
            return new VSSItem(db, node, labeled.VersionNumber);
        }

        /// <summary>
        /// A file is written to Local; a project writes its files into that folder and its
        /// subprojects into subfolders.
        /// </summary>
        public void Get(ref string Local, int Flags)
        {
            if (node.Type == (int)VSSITEM_TYPE.VSSITEM_FILE)
            {
                File.WriteAllBytes(Local, Current.Content);
                return;
            }
            Directory.CreateDirectory(Local);
            foreach (VSSItem child in get_Items(false))
            {
                string path = Path.Combine(Local, child.Name);
                child.Get(ref path, Flags);
            }
        }

        bool IsMine(VSSCheckout Checkout)
        {
            return Checkout.Username.Equals(db.Username, StringComparison.OrdinalIgnoreCase);
        }

        VSSCheckout MyCheckout()
        {
            return history.Checkouts.Find(IsMine) ?? throw new InvalidOperationException("The file is not checked out to you");
        }

        public void Checkout(string Comment, string Local, int Flags)
        {
            if (history.Checkouts.Exists(IsMine)) throw new InvalidOperationException("You already have the file checked out");
            // The local copy is written on every check-out in this stub, whatever Flags asks for.
            File.WriteAllBytes(Local, Current.Content);
            history.Checkouts.Add(new VSSCheckout
            {
                Username = db.Username, Date = DateTime.Now, VersionNumber = VersionNumber,
                Machine = Environment.MachineName, LocalSpec = Local, Comment = Comment ?? ""
            });
        }

        public void Checkin(string Comment, string Local, int Flags)
        {
            VSSCheckout mine = MyCheckout();
            byte[] content = File.ReadAllBytes(string.IsNullOrEmpty(Local) ? mine.LocalSpec : Local);
            history.Add("Checked in", db.Username, Comment, content);
            history.Checkouts.Remove(mine);
        }

        public void UndoCheckout(string Local, int Flags)
        {
            VSSCheckout mine = MyCheckout();
            history.Checkouts.Remove(mine);
            File.WriteAllBytes(string.IsNullOrEmpty(Local) ? mine.LocalSpec : Local, history.Versions.Last().Content);
        }

        /// <summary>
        /// 0 when nobody has the file checked out, 1 when only other users have, 2 when this user has.
        /// </summary>
        public int IsCheckedOut => history.Checkouts.Count == 0 ? 0 : history.Checkouts.Exists(IsMine) ? 2 : 1;
        public List<VSSCheckout> Checkouts => new List<VSSCheckout>(history.Checkouts);

        public bool get_IsDifferent(string Local)
        {
            return !File.ReadAllBytes(Local).SequenceEqual(history.Versions.Last().Content);
        }

        public void Share(VSSItem Item, string Comment, int Flags)
        {
            Node link = new Node { Name = Item.node.Name, Type = Item.node.Type, History = Item.history };
            Place(node, link);
            link.History.Links.Add(link);
        }

        public void Branch(string Comment, int Flags)
        {
            History own = new History { Binary = history.Binary };
            own.Versions.AddRange(history.Versions);
            own.Links.Add(node);
            history.Links.Remove(node);
            node.History = own;
            own.Add("Branched", db.Username, Comment, own.Versions.Last().Content);
        }
    }

    public class VSSVersion
    {
        public int VersionNumber { get; internal set; }
        public string Username { get; internal set; }
        public DateTime Date { get; internal set; }
        public string Action { get; internal set; }
        public string Label { get; internal set; } = "";
        public string LabelComment { get; internal set; } = "";
        public string Comment { get; internal set; }
        public VSSItem VSSItem { get; private set; }
        internal byte[] Content;

        internal VSSVersion For(VSSItem Item)
        {
            VSSVersion version = (VSSVersion)MemberwiseClone();
            version.VSSItem = Item;
            return version;
        }
    }

    public class VSSCheckout
    {
        public string Username { get; internal set; }
        public DateTime Date { get; internal set; }
        public int VersionNumber { get; internal set; }
        public string Machine { get; internal set; }
        public string LocalSpec { get; internal set; }
        public string Comment { get; internal set; }
    }

    public class VSSUser
    {
        readonly Database db;
        readonly Dictionary<string, int> rights = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        string name;
        internal string password;

        internal VSSUser(Database db, string Name, string Password, bool ReadOnly)
        {
            this.db = db;
            name = Name;
            password = Password;
            this.ReadOnly = ReadOnly;
        }

        public string Name
        {
            get { return name; }
            set
            {
                VSSUser other = db.FindUser(value);
                if (other != null && other != this) throw new ArgumentException("User already exists: " + value);
                name = value;
            }
        }

        public string Password
        {
            set { password = value; }
        }

        public bool ReadOnly { get; set; }

        public void Delete()
        {
            db.Users.Remove(this);
        }

        /// <summary>
        /// The rights set on the project or on its nearest parent, else the database's default.
        /// </summary>
        public int get_ProjectRights(string Project)
        {
            int found;
            for (string spec = Project.TrimEnd('/'); spec.Length > 0; spec = spec.Substring(0, Math.Max(spec.LastIndexOf('/'), 0)))
                if (rights.TryGetValue(spec, out found)) return found;
            return db.DefaultProjectRights;
        }

        public void set_ProjectRights(string Project, int Rights)
        {
            rights[Project.TrimEnd('/')] = Rights;
        }

        public void RemoveProjectRights(string Project)
        {
            rights.Remove(Project.TrimEnd('/'));
        }
    }
}
