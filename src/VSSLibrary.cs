/*
 * Wraps a SourceSafeTypeLib database in one class whose instance methods each perform one item,
 * user or database operation and report the outcome as a string: empty on success, otherwise the
 * caught exception's ToString text. Results go back through ref and out parameters, often as
 * string arrays with a fixed column layout per method. OpenDB must run first, because it creates
 * the database object that every other instance method reads through VSS_Database; CloseDB drops
 * it again. Public counters record completed library accesses. htLabels caches a
 * label-to-item-paths map that FillLabels or FillLabelsByAPI build and FindLabel reads.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Forms;
using SourceSafeTypeLib;

namespace IVSSLibrary
{
    /// <summary>
    /// Holds one database connection per instance. The counters and the label cache are also per
    /// instance, so separate instances keep separate tallies.
    /// </summary>
    public class VSSLibrary
    {
        /// <summary>
        /// Shown as the parent project name in GetCheckOutInfo when the item's parent has an empty
        /// name.
        /// </summary>
        private const string proj_Root = "$/";

        /// <summary>
        /// Null until OpenDB runs, and null again after CloseDB. Methods that touch it inside their
        /// try block then return the NullReferenceException text, while those that touch it before
        /// or without a try block throw to the caller.
        /// </summary>
        private VSSDatabase VSS_Database;
        /// <summary>
        /// Set by OpenDB only after Open succeeds, and read back by GetUserPassword; ChangePassword
        /// does not update it.
        /// </summary>
        private string CurrentPassword;
        
        /// <summary>
        /// Maps each label text to an ArrayList of item paths that carry that label. Null until
        /// FillLabels or FillLabelsByAPI first adds an entry. Both only ever add, so paths
        /// accumulate across calls and the same path can appear more than once under one label.
        /// </summary>
        public Hashtable htLabels;

        /// <summary>
        /// Selects what GetLatestVersionInfo searches for. That method compares its int argument
        /// against these values, so any other number matches no case.
        /// </summary>
        public enum Latest
        {
            Comment = 1,
            Label = 2,
            VersionNumber = 3,
            Date = 4,
            LabelComment = 5
        }
        
        /// <summary>
        /// Usage counters, one per kind of library access. Most are incremented right after the
        /// access they name, so an access that throws is not counted; nothing in this class resets
        /// them.
        /// </summary>
        public long AddItemCount;
        public long BranchItemCount;
        public long CheckInItemCount;
        public long CheckOutCommentCount;
        public long CheckOutDateCount;
        public long CheckOutItemCount;
        public long CheckOutLocalSpecCount;
        public long CheckOutMachineCount;
        public long CheckOutUserNameCount;
        public long CheckOutVersionNumberCount;
        public long CreateProjectCount;
        public long DatabaseAddUserCount;
        public long DatabaseDeleteUserCount;
        public long DatabaseEnableRightsCount;
        public long DatabaseGetCurrentProjectCount;
        public long DatabaseGetDBNameCount;
        public long DatabaseGetDefaultRightsCount;
        public long DatabaseGetItemCount;
        public long DatabaseGetItemCountsCount;
        public long DatabaseGetSrcSafeINICount;
        public long DatabaseGetUserCount;
        public long DatabaseGetVersionCount;
        public long DatabaseSetCurrentProjectCount;
        public long DatabaseSetDefaultRightsCount;
        public long DatabaseUserNameCount;
        public long DatabaseUsersCount;
        public long DatabaseGetUserNamesCount;
        public long DestroyItemCount;
        public long DiffItemsCount;
        public long GetItemCount;
        public long GetItemBinaryCount;
        public long GetItemCheckOutsCount;
        public long GetItemChildCount;
        public long GetItemDeletedCount;
        public long GetItemIsCheckedOutCount;
        public long GetItemLinksCount;
        public long GetItemNameCount;
        public long GetItemParentCount;
        public long GetItemTypeCount;
        public long GetItemVersionCount;
        public long GetItemVersionCountsCount;
        public long MoveItemCount;
        public long SetItemCheckOutFolderCount;
        public long SetItemDeletedCount;
        public long SetItemLabelCount;
        public long SetItemNameCount;
        public long SetItemTypeCount;
        public long OpenMethodCount;
        public long ShareItemCount;
        public long UnCheckOutItemCount;
        public long UserChangePasswordCount;
        public long UserGetReadOnlyCount;
        public long UserGetRightsCount;
        public long UserGetNameCount;
        public long UserRemoveRightsCount;
        public long UserSetNameCount;
        public long UserSetReadOnlyCount;
        public long UserSetRightsCount;
        public long VersionActionCount;
        public long VersionCommentCount;
        public long VersionDateCount;
        public long VersionLabelCount;
        public long VersionLabelCountCommentCount;
        public long VersionSpecCount;
        public long VersionUserNameCount;
        public long VersionVersionCount;

        /// <summary>
        /// Leaves the database unset, so OpenDB must be called before any other instance method.
        /// </summary>
        public VSSLibrary() {}

        public string AddItem(string ParentProject, string ItemToAddPath, string AddComment, int Flags)
        {
            // Any failure, whether from the lookup or from Add, is caught, and its full ToString
            // text (stack trace included) is returned instead of thrown. Callers test the result's
            // length; the methods below follow the same pattern.
            try
            {
                // The second argument false looks the project up among items that are not deleted.
                VSSItem VSSItem = VSS_Database.get_VSSItem(ParentProject, false);
                VSSItem.Add(ItemToAddPath, AddComment, Flags);
                AddItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// ReadOnly sets the new user's read-only flag at creation; IsUserReadOnly and
        /// ChangeUserReadOnlyRights read and change it later.
        /// </summary>
        public string AddUser(string UserName, string Password, bool ReadOnly)
        {
            try
            {
                VSS_Database.AddUser(UserName, Password, ReadOnly);
                DatabaseAddUserCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Reads the database-wide project-rights switch into Enabled. EnabledProjectRights writes
        /// the same switch, and both bump DatabaseEnableRightsCount.
        /// </summary>
        public string AreProjectRightsEnabled(ref bool Enabled)
        {
            try
            {
                Enabled = VSS_Database.ProjectRightsEnabled;
                DatabaseEnableRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        /// <summary>
        /// Looks the item up as not deleted and then branches it, passing Comment and Flags
        /// through; the lookup and the branch are counted separately.
        /// </summary>
        public string BranchItem(string ItemToBranch, string Comment, int Flags)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToBranch, false);
                DatabaseGetItemCount++;
                VSSItem.Branch(Comment, Flags);
                BranchItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Sets the password of the named user, who need not be the one logged in. CurrentPassword
        /// is left as OpenDB set it, so GetUserPassword still returns the login password.
        /// </summary>
        public string ChangePassword(string NewPassword, string UserName)
        {
            try
            {
                VSSUser User = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                User.Password = NewPassword;
                UserChangePasswordCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Renames the database user, so later calls must use NewName to find that user.
        /// </summary>
        public string ChangeUserName(string UserName, string NewName)
        {
            try
            {
                VSSUser User = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                User.Name = NewName;
                UserSetNameCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Sets or clears the same read-only flag that AddUser sets and IsUserReadOnly reads.
        /// </summary>
        public string ChangeUserReadOnlyRights(string UserName, bool ReadOnly)
        {
            try
            {
                VSSUser User = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                User.ReadOnly = ReadOnly;
                UserSetReadOnlyCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Checks the item in from CheckInPath. Comment is taken by reference but only read, so the
        /// caller's string comes back unchanged.
        /// </summary>
        public string CheckInItem(string ItemToCheckIn, string CheckInPath, ref string Comment, int Flags)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToCheckIn, false);
                VSSItem.Checkin(Comment, CheckInPath, Flags);
                CheckInItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Checks the item out to CheckOutPath. As in CheckInItem, Comment is only read.
        /// </summary>
        public string CheckOutItem(string ItemToCheckOut, string CheckOutPath, ref string Comment, int Flags)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToCheckOut, false);
                VSSItem.Checkout(Comment, CheckOutPath, Flags);
                CheckOutItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// get_Version returns a VSSItem bound to that version number, and the checkout is made on
        /// that object rather than on the current item.
        /// </summary>
        public string CheckOutVersion(string Comment, string ItemPath, int VersionNumber, string LocalPath, int Flags)
        {
            try
            {
                VSSItem Item = VSS_Database.get_VSSItem(ItemPath, false);
                DatabaseGetItemCount++;
                VSSItem SSItem = Item.get_Version(VersionNumber);
                DatabaseGetVersionCount++;
                SSItem.Checkout(Comment, LocalPath, 0);
                CheckOutItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Works like CheckOutVersion, except that the version is picked by its label text.
        /// </summary>
        public string CheckOutVersionByLabel(string Comment, string ItemPath, string VersionLabel, string LocalPath, int Flags)
        {
            try
            {
                VSSItem Item = VSS_Database.get_VSSItem(ItemPath, false);
                DatabaseGetItemCount++;
                VSSItem SSItem = Item.get_Version(VersionLabel);
                GetItemVersionCount++;
                SSItem.Checkout(Comment, LocalPath, 0);
                CheckOutItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Only clears the reference; no method is called on the database object. Later instance
        /// calls then hit a null database until OpenDB runs again.
        /// </summary>
        public string CloseDB()
        {
            try
            {
                VSS_Database = null;
            }
            catch(Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Creates ProjectName as a subproject of the existing project Parent.
        /// CreateProjectRecursive calls it with Parent ending in "/", for example Parent "$/A/" and
        /// ProjectName "B".
        /// </summary>
        public string CreateProject(string Parent, string ProjectName, string Comment)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(Parent, false);
                VSSItem.NewSubproject(ProjectName, Comment);
                CreateProjectCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Walks the path one segment at a time and creates each segment that does not exist yet.
        /// For "$/A/B" the segments are "$", "A" and "B". The tested paths are "$/", "$/A/" and
        /// "$/A/B/", and the parents used for creation are "/", "$/" and "$/A/". The first
        /// CreateProject error is returned and stops the walk.
        /// </summary>
        public string CreateProjectRecursive(string ProjectPath, string Comment)
        {
            string[] Paths = ProjectPath.Split('/');
            string TestPath = string.Empty;

            if (Paths.Length == 0)
                return "";
            
            for (int i=0; i < Paths.Length; i++)
            {
                TestPath = TestPath + Paths[i] + "/";
                // TargetProject is the parent of TestPath plus a slash, so CreateProject always
                // receives a parent spec that ends in "/".
                string TargetProject = VSSLibrary.GetProjectPath(TestPath) + "/";

                // Segments that already exist are skipped, so running this on a path that exists
                // in full creates nothing and returns "".
                if (!ItemExists(TestPath))
                {
                    string Error = CreateProject(TargetProject, Paths[i], Comment);
                    // Segments created before the failing one stay in the database.
                    if (Error.Length > 0) return Error;
                }

                // Every tested path goes to the trace listeners, whether or not it had to be
                // created.
                Trace.WriteLine(TestPath);
            }

            return "";
        }
        
        /// <summary>
        /// With Destroy false the item is only marked deleted, which RecoverItem can undo. With
        /// Destroy true, Destroy is called instead of setting the flag.
        /// </summary>
        public string DeleteItem(string ItemToDelete, bool Destroy)
        {
            bool Deleted = false;
            
            try
            {
                // The error text from IsItemDeleted is dropped, and on any failure there Deleted
                // stays false. Its result decides how the item is looked up next, so an item that
                // is already deleted can still be found and destroyed.
                IsItemDeleted(ItemToDelete, ref Deleted);
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToDelete, Deleted);
                DatabaseGetItemCount++;
                if (!Destroy)
                {
                    VSSItem.Deleted = true;
                    SetItemDeletedCount++;
                }
                else
                {
                    VSSItem.Destroy();
                    DestroyItemCount++;
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Removes the named user through the user object's Delete.
        /// </summary>
        public string DeleteUser(string UserName)
        {
            try
            {
                VSSUser VSSUser = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                VSSUser.Delete();
                DatabaseDeleteUserCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// ItemsDiff receives the library's comparison of the stored item with the local file at
        /// LocalItemToDiff. It is left untouched if the lookup fails.
        /// </summary>
        public string DoItemsDiffer(string VSSItemToDiff, string LocalItemToDiff, ref bool ItemsDiff)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(VSSItemToDiff, false);
                DatabaseGetItemCount++;
                ItemsDiff = VSSItem.get_IsDifferent(LocalItemToDiff);
                DiffItemsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Turns the database-wide project-rights switch on or off; AreProjectRightsEnabled reads
        /// it back.
        /// </summary>
        public string EnabledProjectRights(bool Enable)
        {
            try
            {
                VSS_Database.ProjectRightsEnabled = Enable;
                DatabaseEnableRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Returns the local folder of UserName's checkout of the item. The name test is an exact,
        /// case-sensitive comparison, and the first matching checkout wins. CheckOutPath is cleared
        /// first, so it stays "" when that user has no checkout or the lookup fails.
        /// </summary>
        public string GetCheckOutFolder(string ItemPath, string UserName, ref string CheckOutPath)
        {
            CheckOutPath = "";
            VSSItem VSSItem;
            
            try
            {
                VSSItem = VSS_Database.get_VSSItem(ItemPath, false);
                foreach (VSSCheckout VSSCheckout in VSSItem.Checkouts)
                {
                    CheckOutUserNameCount++;
                    if (VSSCheckout.Username == UserName)
                    {
                        CheckOutPath = VSSCheckout.LocalSpec;
                        CheckOutLocalSpecCount++;
                        break;
                    }
                }
                GetItemCheckOutsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }

        /// <summary>
        /// Fills one row per checkout with eight columns: user, date, version number, machine,
        /// local path, parent project name, comment and item name. The item lookup and the
        /// Checkouts count run before the try block, so their failures throw to the caller instead
        /// of returning text.
        /// </summary>
        public string GetCheckOutInfo(out string[,] CheckOutData, string FilePath)
        {
            int TotalCheckedOutItems, i;
            VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
            DatabaseGetItemCount++;
            TotalCheckedOutItems = VSSItem.Checkouts.Count;
            GetItemCheckOutsCount++;
            CheckOutData = new string[TotalCheckedOutItems, 8];
            
            try
            {
                i = 0;
                foreach (VSSCheckout VSSCheckout in VSSItem.Checkouts)
                {
                    CheckOutData[i, 0] = VSSCheckout.Username;
                    CheckOutUserNameCount++;
                    CheckOutData[i, 1] = VSSCheckout.Date.ToString();
                    CheckOutDateCount++;
                    CheckOutData[i, 2] = VSSCheckout.VersionNumber.ToString();
                    CheckOutVersionNumberCount++;
                    CheckOutData[i, 3] = VSSCheckout.Machine;
                    CheckOutMachineCount++;
                    CheckOutData[i, 4] = VSSCheckout.LocalSpec;
                    CheckOutLocalSpecCount++;
                    // An empty parent name is reported as proj_Root. Columns 5 and 7 come from the
                    // item, not the checkout, so they repeat in every row.
                    if (VSSItem.Parent.Name == "")
                    {
                        GetItemParentCount++;
                        CheckOutData[i, 5] = proj_Root;
                    }
                    else
                    {
                        GetItemParentCount++;
                        CheckOutData[i, 5] = VSSItem.Parent.Name;
                    }
                    CheckOutData[i, 6] = VSSCheckout.Comment;
                    CheckOutCommentCount++;
                    CheckOutData[i, 7] = VSSItem.Name;
                    GetItemNameCount++;
                    i++;
                }
                GetItemCheckOutsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// CheckOutStatus gets the raw integer from IsCheckedOut; IsFileCheckedOut turns the same
        /// value into a bool by testing it for non-zero.
        /// </summary>
        public string GetCheckOutState(string FilePath, ref int CheckOutStatus)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
                DatabaseGetItemCount++;
                CheckOutStatus = VSSItem.IsCheckedOut;
                GetItemIsCheckedOutCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Unlike most methods here, this returns the current project itself rather than an error
        /// string. It has no try block, so failures throw.
        /// </summary>
        public string GetCurrentProject()
        {
            string CurrentProject = VSS_Database.CurrentProject;
            DatabaseGetCurrentProjectCount++;
            return CurrentProject;
        }
        
        public string GetDatabaseName(ref string DataBaseName)
        {
            try
            {
                DataBaseName = VSS_Database.DatabaseName;
                DatabaseGetDBNameCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Rights receives the default project rights as an integer; SetDefaultUserRights writes
        /// the same value.
        /// </summary>
        public string GetDefaultUserRights(ref int Rights)
        {
            try
            {
                Rights = VSS_Database.DefaultProjectRights;
                DatabaseGetDefaultRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }

        /// <summary>
        /// Makes two passes over the project's children, deleted ones included. The first pass
        /// counts deleted items to size the array, and the second fills a name column and a type
        /// column (the integer item type as text) for each one. The lookup and the counting pass
        /// run outside the try block, so their failures throw.
        /// </summary>
        public string GetDeletedItems(out string[,] DeletedItems, string ProjectPath)
        {
            int i;
            int DeletedItemCount = 0;
            VSSItem ParentItem = VSS_Database.get_VSSItem(ProjectPath, false);
            DatabaseGetItemCount++;
            foreach (VSSItem Item in ParentItem.get_Items(true))
            {
                if(Item.Deleted)
                    DeletedItemCount++;
                GetItemDeletedCount++;
            }
            DatabaseGetItemCountsCount++;
            DeletedItems = new string[DeletedItemCount, 2];
            
            try
            {
                i = 0;
                // get_Items is called again here, so the rows depend on this enumeration yielding
                // the same deleted items as the counting pass did.
                foreach (VSSItem Item in ParentItem.get_Items(true))
                {
                    if (Item.Deleted)
                    {
                        DeletedItems[i, 0] = Item.Name;
                        GetItemNameCount++;
                        DeletedItems[i, 1] = Item.Type.ToString();
                        GetItemTypeCount++;
                        i++;
                    }
                    GetItemDeletedCount++;
                }
                DatabaseGetItemCountsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Takes an item object rather than a path. If the item is checked out, FileDate is the
        /// date of the first checkout enumerated; otherwise it is the date of the first version
        /// that get_Versions(0) yields. With no checkouts and no versions, FileDate keeps the
        /// caller's value.
        /// </summary>
        public string GetFileDate(VSSItem VSS_File, ref string FileDate)
        {
            bool FirstVersionTaken;
            
            try
            {
                if (VSS_File.Checkouts.Count != 0)
                {
                    foreach (VSSCheckout VSSCheckout in VSS_File.Checkouts)
                    {
                        // The break keeps only the first checkout's date.
                        FileDate = VSSCheckout.Date.ToString();
                        CheckOutDateCount++;
                        break;
                    }
                    GetItemCheckOutsCount++;
                }
                else
                {
                    FirstVersionTaken = false;
                    foreach (VSSVersion VSSVersion in VSS_File.get_Versions(0))
                    {
                        // Later versions do not overwrite the first version's date.
                        if (!FirstVersionTaken)
                            FileDate = VSSVersion.Date.ToString();
                        CheckOutDateCount++;
                        FirstVersionTaken = true;
                    }
                    GetItemVersionCountsCount++;
                }
                GetItemCheckOutsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Counts the versions in one enumeration, sizes the array, then enumerates again to fill
        /// nine columns: version number, user, date, action, label, label comment, the version's
        /// item name, comment, and the queried item's spec, which repeats in every row. Flags goes
        /// to both get_Versions calls, so both passes use the same filter. The lookup and the
        /// counting pass are outside the try block and throw on failure.
        /// </summary>
        public string GetHistory(out string[,] ItemData, string ItemPath, int Flags)
        {
            int i = 0;
            VSSItem VSSItem = VSS_Database.get_VSSItem(ItemPath, false);
            DatabaseGetItemCount++;
            
            foreach (object VSSVersion in VSSItem.get_Versions(Flags))
            {
                i++;
            }
            GetItemVersionCountsCount++;

            ItemData = new string[i, 9];
            
            try
            {
                i = 0;
                foreach (VSSVersion VSSVersion in VSSItem.get_Versions(Flags))
                {
                    ItemData[i, 0] = VSSVersion.VersionNumber.ToString();
                    VersionVersionCount++;
                    ItemData[i, 1] = VSSVersion.Username;
                    VersionUserNameCount++;
                    ItemData[i, 2] = VSSVersion.Date.ToString();
                    VersionDateCount++;
                    ItemData[i, 3] = VSSVersion.Action;
                    VersionActionCount++;
                    ItemData[i, 4] = VSSVersion.Label;
                    VersionLabelCount++;
                    ItemData[i, 5] = VSSVersion.LabelComment;
                    VersionLabelCountCommentCount++;
                    ItemData[i, 6] = VSSVersion.VSSItem.Name;
                    GetItemNameCount++;
                    ItemData[i, 7] = VSSVersion.Comment;
                    VersionCommentCount++;
                    ItemData[i, 8] = VSSItem.Spec;
                    VersionSpecCount++;
                    i++;
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// GetPath is passed by reference to Get, so any path the library writes back reaches the
        /// caller.
        /// </summary>
        public string GetItem(string ItemToGet, ref string GetPath, int Flags)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToGet, false);
                VSSItem.Get(ref GetPath, Flags);
                GetItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }

        /// <summary>
        /// Walks the versions in the order get_Versions(0) yields them and keeps the first one that
        /// fits WhatToFind; ItemSet stops later versions from overwriting it. For Comment, Label
        /// and LabelComment the result holds the text, its version number and its date, and
        /// versions with empty text are passed over. Date fills only slot 0. Unfilled slots stay
        /// null, and an unknown WhatToFind leaves all three null yet returns "".
        /// </summary>
        public string GetLatestVersionInfo(out string[] ItemData, string ItemPath, int WhatToFind)
        {
            bool ItemSet = false;
            ItemData = new string[3];
            VSSItem VSSItem;
            
            try
            {
                VSSItem = VSS_Database.get_VSSItem(ItemPath, false);
                DatabaseGetItemCount++;
                foreach (VSSVersion VSSVersion in VSSItem.get_Versions(0))
                {
                    switch (WhatToFind)
                    {
                        case (int)Latest.Comment:
                            if (!ItemSet && VSSVersion.Comment.Length != 0)
                            {
                                ItemSet = true;
                                ItemData[0] = VSSVersion.Comment;
                                VersionCommentCount++;
                                ItemData[1] = VSSVersion.VersionNumber.ToString();
                                VersionVersionCount++;
                                ItemData[2] = VSSVersion.Date.ToString();
                                VersionDateCount++;	    
                            }
                            break;
                        case (int)Latest.Label:
                            if (!ItemSet && VSSVersion.Label.Length != 0)
                            {
                                ItemSet = true;
                                ItemData[0] = VSSVersion.Label;
                                VersionLabelCount++;
                                ItemData[1] = VSSVersion.VersionNumber.ToString();
                                VersionVersionCount++;
                                ItemData[2] = VSSVersion.Date.ToString();
                                VersionDateCount++;
                            }
                            break;
                        case (int)Latest.Date:
                            if (!ItemSet)
                            {
                                ItemData[0] = VSSVersion.Date.ToString();
                                VersionDateCount++;
                                ItemSet = true;
                            }
                            break;
                        case (int)Latest.LabelComment:
                            if (!ItemSet && VSSVersion.LabelComment.Length !=0)
                            {
                                ItemSet = true;
                                ItemData[0] = VSSVersion.LabelComment;
                                VersionCommentCount++;
                                ItemData[1] = VSSVersion.VersionNumber.ToString();
                                VersionVersionCount++;
                                ItemData[2] = VSSVersion.Date.ToString();
                                VersionDateCount++;
                            }
                            break;
                        // Reads the item's own VersionNumber rather than the enumerated version's.
                        // The loop still visits every version, but only its first pass writes.
                        case (int)Latest.VersionNumber:
                            if (!ItemSet)
                            {
                                ItemData[0] = VSSItem.VersionNumber.ToString();
                                VersionVersionCount++;
                                ItemSet = true;
                            }
                            break;
                    }
                }
                GetItemVersionCountsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Lists the spec of each link's parent project, so an item shared into three projects
        /// gives three entries. The lookup and the Links count run before the try block, so their
        /// failures throw.
        /// </summary>
        public string GetLinksInfo(out string[] LinksData, string FilePath)
        {
            int i, TotalLinks;
            VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
            DatabaseGetItemCount++;
            TotalLinks = VSSItem.Links.Count;
            LinksData = new string[TotalLinks];
            
            try
            {
                i = 0;
                foreach (VSSItem Link in VSSItem.Links)
                {
                    LinksData[i] = Link.Parent.Spec;
                    GetItemParentCount++;
                    i++;
                }
                GetItemLinksCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// There is no try block, so failures throw, and the result is the path itself rather than
        /// error text.
        /// </summary>
        public string GetSrcSafeINIPath()
        {
            string SrcSafeIni = VSS_Database.SrcSafeIni;
            DatabaseGetSrcSafeINICount++;
            return SrcSafeIni;
        }

        /// <summary>
        /// Returns the count itself rather than error text, and throws on failure.
        /// </summary>
        public int GetUserCount()
        {
            int UserCount = VSS_Database.Users.Count;
            DatabaseUsersCount++;
            return UserCount;
        }

        /// <summary>
        /// Fills one row per user: the name, and the read-only flag as "True" or "False". The array
        /// is sized from a Users count taken before the try block, so a failure there throws.
        /// </summary>
        public string GetUserData(out string[,] UserData)
        {
            int i = 0;
            int UserCount = VSS_Database.Users.Count;
            DatabaseUsersCount++;
            UserData = new string[UserCount, 2];
             
            try
            {
                foreach (VSSUser VSSUser in VSS_Database.Users)
                {
                    UserData[i, 0] = VSSUser.Name;
                    UserGetNameCount++;
                    UserData[i, 1] = VSSUser.ReadOnly.ToString();
                    UserGetReadOnlyCount++;
                    i++;
                }
                DatabaseGetUserNamesCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// UserName receives the name the database reports for the logged-in user.
        /// </summary>
        public string GetUserName(ref string UserName)
        {
            try
            {
                UserName = VSS_Database.Username;
                DatabaseUserNameCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Returns the password that OpenDB stored; it is null before a successful OpenDB.
        /// </summary>
        public string GetUserPassword(ref string UsersPassword)
        {
            try
            {
                UsersPassword = CurrentPassword;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Rights receives the user's rights integer for ProjectPath, as the library reports it.
        /// </summary>
        public string GetUserRights(string ProjectPath, string UserName, ref int Rights)
        {
            try
            {
                VSSUser VSSUser = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                Rights = VSSUser.get_ProjectRights(ProjectPath);
                UserGetRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }

        /// <summary>
        /// The labelled version is fetched into LocalPath. LocalPath is a by-value parameter, so
        /// unlike in GetItem, a path the library writes back does not reach the caller.
        /// </summary>
        public string GetVersionByLabel(string ItemPath, string Label, string LocalPath, int Flags)
        {
            try
            {
                VSSItem Item = VSS_Database.get_VSSItem(ItemPath, false);
                DatabaseGetItemCount++;
                VSSItem SSItem = Item.get_Version(Label);
                DatabaseGetVersionCount++;
                SSItem.Get(ref LocalPath, Flags);
                GetItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }
        
        /// <summary>
        /// Works like GetVersionByLabel, but picks the version by number.
        /// </summary>
        public string GetVersionByVersionNumber(string ItemPath, int VersionNumber, string LocalPath, int Flags)
        {
            try
            {
                VSSItem Item = VSS_Database.get_VSSItem(ItemPath, false);
                DatabaseGetItemCount++;
                VSSItem SSItem = Item.get_Version(VersionNumber);
                DatabaseGetVersionCount++;
                SSItem.Get(ref LocalPath, Flags);
                GetItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }
        
        /// <summary>
        /// When Deleted is true this returns "" at once and leaves WorkingFolder as the caller
        /// passed it; otherwise WorkingFolder gets the item's LocalSpec.
        /// </summary>
        public string GetWorkingFolder(string ProjectPath, ref string WorkingFolder, bool Deleted)
        {
            try
            {
                if (Deleted)
                    return "";
                VSSItem VSSItem = VSS_Database.get_VSSItem(ProjectPath, Deleted);
                DatabaseGetItemCount++;
                WorkingFolder = VSSItem.LocalSpec;
                SetItemCheckOutFolderCount++;
                return "";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        /// <summary>
        /// Lists only project children, with the name and a "True"/"False" deleted flag. If the
        /// parent itself is deleted, every child is reported as deleted. On failure Children stays
        /// a 0-by-0 array.
        /// </summary>
        public string HasSubProject(out string[,] Children, string ProjectPath, bool ItemIsDeleted, bool IncludeDeleted)
        {
            Children = new string[0, 0];
            int nChildren;
            IVSSItems ItemsCollection;
            VSSItem VSSItem;

            try
            {
                nChildren = 0;
                // ItemIsDeleted picks how ProjectPath itself is looked up, and IncludeDeleted
                // decides whether deleted children are listed.
                VSSItem = VSS_Database.get_VSSItem(ProjectPath, ItemIsDeleted);
                ItemsCollection = VSSItem.get_Items(IncludeDeleted);
                DatabaseGetItemCount++;
                foreach (VSSItem Item in ItemsCollection)
                {
                    // Only projects are counted; files in the collection are skipped in both
                    // passes.
                    if (Item.Type == (int)VSSITEM_TYPE.VSSITEM_PROJECT)
                        nChildren++;
                    GetItemTypeCount++;
                }
                DatabaseGetItemCountsCount++;
                // The same collection is enumerated again. This relies on it yielding the same
                // project items in the same order as the counting pass.
                Children = new string[nChildren, 2];
                nChildren = 0;
                foreach (VSSItem Item in ItemsCollection)
                {
                    if (Item.Type == (int)VSSITEM_TYPE.VSSITEM_PROJECT)
                    {
                        Children[nChildren, 0] = Item.Name;
                        GetItemNameCount++;
                        // Reaching the else branch means Item.Deleted is false, so the cell there
                        // becomes "False".
                        if (Item.Deleted || VSSItem.Deleted)
                            Children[nChildren, 1] = "True";
                        else
                        {
                            Children[nChildren, 1] = Item.Deleted.ToString();
                            GetItemDeletedCount++;
                        }
                        GetItemDeletedCount++;
                        nChildren++;
                    }
                    GetItemTypeCount++;
                }
                DatabaseGetItemCountsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }
        
        /// <summary>
        /// Binary receives the item's binary flag, which SetFileType writes.
        /// </summary>
        public string IsFileBinary(string FilePath, ref bool Binary)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
                DatabaseGetItemCount++;
                Binary = VSSItem.Binary;
                GetItemBinaryCount++;
                return "";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
        
        /// <summary>
        /// IsCheckedOut is an integer status, and any non-zero value counts as checked out.
        /// </summary>
        public string IsFileCheckedOut(string FilePath, ref bool CheckOutState)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
                DatabaseGetItemCount++;
                CheckOutState = !(VSSItem.IsCheckedOut == 0);
                GetItemIsCheckedOutCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// True only when more than one checkout exists, so a single checkout gives false.
        /// </summary>
        public string IsFileCheckedOutMultiple(string FilePath, ref bool CheckedOutMultiple)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
                DatabaseGetItemCount++;
                CheckedOutMultiple = VSSItem.Checkouts.Count > 1;
                GetItemCheckOutsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Looks the item up with the deleted flag set and copies its Deleted flag. Deleted is
        /// cleared first, so it reads false on every failure.
        /// </summary>
        public string IsItemDeleted(string FilePath, ref bool Deleted)
        {
            Deleted = false;
            
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, true);
                DatabaseGetItemCount++;
                Deleted = VSSItem.Deleted;
                GetItemDeletedCount++;
                return "";
            }
            catch(Exception e)
            {
                // A lookup that fails with exactly this message counts as not deleted and returns
                // "" with no error; any other message is returned as text. DeleteItem relies on
                // this to treat such an item as a normal one.
                if (e.Message == "File or project not found") return "";
                return e.ToString();
            }
        }
        
        /// <summary>
        /// Shared is true when the item has more than one link, meaning it sits in more than one
        /// project.
        /// </summary>
        public string IsItemShared(string FilePath, ref bool Shared)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
                DatabaseGetItemCount++;
                Shared = VSSItem.Links.Count > 1;
                GetItemLinksCount++;
                return "";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        public string IsUserReadOnly(string UserName, ref bool ReadOnly)
        {
            try
            {
                VSSUser VSSUser = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                ReadOnly = VSSUser.ReadOnly;
                UserGetReadOnlyCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Walks every database user and compares names after ToUpper on both sides, so "admin"
        /// matches "ADMIN". IsValidUser starts false, and only the first match sets it.
        /// DatabaseGetUserNamesCount grows once for each user passed over before the match.
        /// </summary>
        public string IsUserValid(string UserName, ref bool IsValidUser)
        {
            IsValidUser = false;
            string ReturnString;	
            try
            {
                foreach (VSSUser VSSUser in VSS_Database.Users)
                {
                    if (UserName.ToUpper() == VSSUser.Name.ToUpper())
                    {
                        IsValidUser = true;
                        DatabaseGetUserCount++;
                        break;
                    }
                    DatabaseGetUserNamesCount++;
                }
                   ReturnString = "";
            }
            catch(Exception e)
            {
                ReturnString = e.ToString();
            }

            return ReturnString;
        }
        
        /// <summary>
        /// Applies Label and its Comment to the item found at ItemToLabel.
        /// </summary>
        public string LabelItem(string ItemToLabel, string Label, string Comment)
        {	
            try
            {	
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToLabel ,false);
                VSSItem.Label(Label, Comment);
                SetItemLabelCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }

        /// <summary>
        /// Both specs are looked up as not deleted, and the source is then moved under the target
        /// project.
        /// </summary>
        public string MoveProject(string SourcePath, string TargetPath)
        {
            try
            {
                VSSItem VSSFromItem = VSS_Database.get_VSSItem(SourcePath, false);
                VSSItem VSSToItem = VSS_Database.get_VSSItem(TargetPath, false);
                DatabaseGetItemCount += 2;
                VSSFromItem.Move(VSSToItem);
                MoveItemCount++;

                return "";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }

        /// <summary>
        /// A new database object replaces VSS_Database before Open is tried. After a failed Open
        /// any earlier connection is therefore gone, and the field holds an unopened object.
        /// CurrentPassword and the counter change only when Open succeeds.
        /// </summary>
        public string OpenDB(string UserName, string PassWord, string Path)
        {
            VSS_Database = new VSSDatabaseClass();
            
            try
            {
                VSS_Database.Open(Path, UserName, PassWord);
                CurrentPassword = PassWord;
                OpenMethodCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Finds the item as deleted and clears its Deleted flag, reversing DeleteItem with Destroy
        /// false.
        /// </summary>
        public string RecoverItem(string ItemToRecover)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToRecover, true);
                VSSItem.Deleted = false;
                SetItemDeletedCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Calls RemoveProjectRights for the user on ProjectPath, the same per-project setting that
        /// SetUserRights and GetUserRights act on.
        /// </summary>
        public string RemoveUserRights(string ProjectPath, string UserName)
        {
            try
            {
                VSSUser VSSUser	= VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                VSSUser.RemoveProjectRights(ProjectPath);
                UserRemoveRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Renames by assigning Name; ItemPath must name an item that is not deleted.
        /// </summary>
        public string Rename(string ItemPath, string NewName)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemPath, false);
                DatabaseGetItemCount++;
                VSSItem.Name = NewName;
                SetItemNameCount++;
                return "";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
        
        /// <summary>
        /// Changes the database's current project, the value GetCurrentProject returns.
        /// </summary>
        public string SetCurrentProject(string ProjectPath)
        {	
            try
            {
                VSS_Database.CurrentProject = ProjectPath;
                DatabaseSetCurrentProjectCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        
        /// <summary>
        /// Writes the default rights integer that GetDefaultUserRights reads.
        /// </summary>
        public string SetDefaultUserRights(int Rights)
        {
            try
            {
                VSS_Database.DefaultProjectRights = Rights;
                DatabaseSetDefaultRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }

        /// <summary>
        /// Sets or clears the item's binary flag, the value IsFileBinary reads back.
        /// </summary>
        public string SetFileType(string FilePath, bool Binary)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(FilePath, false);
                DatabaseGetItemCount++;
                VSSItem.Binary = Binary;
                SetItemTypeCount++;
                return "";
            }
            catch (Exception e)
            {
                return e.ToString();
            }
        }
        
        /// <summary>
        /// Sets the user's rights integer on ProjectPath through set_ProjectRights.
        /// </summary>
        public string SetUserRights(string ProjectPath, string UserName, int Rights)
        {
            try
            {
                VSSUser VSSUser = VSS_Database.get_User(UserName);
                DatabaseGetUserCount++;
                VSSUser.set_ProjectRights(ProjectPath, Rights);
                UserSetRightsCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }
        
        /// <summary>
        /// Assigns LocalFolder to the item's LocalSpec, the value GetWorkingFolder reads.
        /// </summary>
        public string SetWorkingFolder(string ItemPath, string LocalFolder)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemPath, false);
                VSSItem.LocalSpec = LocalFolder;
                SetItemCheckOutFolderCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }
        
        /// <summary>
        /// Shares the item at ItemToShare into the project at ShareTarget. Both are looked up as
        /// not deleted before Share is called on the target.
        /// </summary>
        public string ShareItem(string ShareTarget, string ItemToShare, string Comment, int Flags)
        {
            try
            {
                VSSItem TargetItem = VSS_Database.get_VSSItem(ShareTarget, false);
                VSSItem SharedItem = VSS_Database.get_VSSItem(ItemToShare, false);
                DatabaseGetItemCount++;
                TargetItem.Share(SharedItem, Comment, Flags);
                ShareItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }

        /// <summary>
        /// Undoes the checkout, passing UnCheckOutPath and Flags to UndoCheckout unchanged.
        /// </summary>
        public string UnCheckOutItem(string ItemToUnCheckOut, string UnCheckOutPath, int Flags)
        {
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemToUnCheckOut, false);
                VSSItem.UndoCheckout(UnCheckOutPath, Flags);
                UnCheckOutItemCount++;
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            
            return "";
        }
        /// <summary>
        /// Stores Password as CurrentPassword and returns it, since an assignment expression yields
        /// the assigned value.
        /// </summary>
        private string UserPassword(string Password)
        {
            return CurrentPassword = Password;
        }

        // Gets the parent project info from a path
        public static string GetProjectPath(string ProjectItem)
        {
            string strResult = string.Empty;
            string strItemLoc = ProjectItem;
            int nLoc = 0;
            // One trailing slash is dropped before the last "/" is searched for, so "$/A/B" and
            // "$/A/B/" both give "$/A", and "$/A" gives "$".
            if (strItemLoc.EndsWith("/"))
                strItemLoc = strItemLoc.Remove(strItemLoc.Length - 1, 1);
            nLoc = strItemLoc.LastIndexOf("/");
            // Without a slash after position 0 the result stays "". For example, "$/" trims to
            // "$", which has no slash.
            if (nLoc > 0)
                strResult = ProjectItem.Substring(0, nLoc);
            return strResult;
        }

        /// <summary>
        /// True when the lookup as not deleted returns an object. Any exception, including a
        /// missing item or an unopened database, gives false instead of error text.
        /// </summary>
        public bool ItemExists(string vssItem)
        {
            VSSItem Item;
            bool retval = false;
            try 
            {
                Item = VSS_Database.get_VSSItem(vssItem, false);
                retval = Item != null;
            }
            catch (Exception)
            {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Returns the full path of the parent directory; Directory.GetParent resolves a relative
        /// path against the current directory first. For a root such as "C:\", GetParent returns
        /// null, so reading FullName throws.
        /// </summary>
        public static string FilePath(string strFullPath)
        {
            return Directory.GetParent(strFullPath).FullName;
        }

        /// <summary>
        /// Cuts the parent path off the front, so "C:\dir\file.txt" gives "\file.txt" with the
        /// separator included. The cut lines up only when strFullPath is already absolute, because
        /// FilePath returns a full path.
        /// </summary>
        public static string FileName(string strFullPath)
        {
            string strPath = FilePath(strFullPath);
            return strFullPath.Substring(strPath.Length);
        }
        //
        // Filling labels
        //
        public string FillLabels(string ItemPath)
        {
            // Builds htLabels from the label files in the data\labels folder under the directory
            // that holds the database's SrcSafeIni file. Each file yields one label, and every
            // bracketed path in it that begins with ItemPath is added under that label.
            try
            {
                // Obtain labels from VSS's DATA directory 
                string strSrcSafeDir = Directory.GetParent(VSS_Database.SrcSafeIni).FullName + @"\data\labels";
                // A missing labels folder returns "" and leaves htLabels as it was.
                if (!Directory.Exists(strSrcSafeDir)) return "";

                string[] arrFiles = Directory.GetFiles(strSrcSafeDir);
                                                
                foreach (string strFile in arrFiles)
                {
                    string strLabel = string.Empty;
                                    
                    // OpenText reads the file as UTF-8 text. A file that fails to open ends the
                    // whole scan through the catch, and labels from earlier files are kept.
                    StreamReader streamLabel = File.OpenText(strFile);
                    string strWhole = streamLabel.ReadToEnd();
                    streamLabel.Close();
                                    
                    // Without RegexOptions.Multiline, ^ matches only at the start of the text, so
                    // the label line must be the first in the file. Group 1 takes everything
                    // between the first and the last quote on that line.
                    string strFind = @"^Label\s=\s\""(.*)\""";
                    Match oM = Regex.Match(strWhole, strFind);
                    
                    if (!oM.Success) continue;
                    
                    strLabel = oM.Groups[1].Value;
                                    
                    // The escaped path is matched as a prefix inside square brackets. For
                    // example, "$/A" also matches "[$/AB/x]".
                    string pattern = @"\[("+Regex.Escape(ItemPath)+@".*)\]";
                    Regex Regexes = new Regex(pattern);
                    MatchCollection Matches = Regexes.Matches(strWhole);
                    for (int i = 0; i != Matches.Count ; i++)
                    {
                        ArrayList aItemPath = null;

                        // A label key can hold null, because the branch below adds it with null
                        // before the list is stored; such a key gets a fresh list.
                        if (htLabels == null) htLabels = new Hashtable();

                        if (htLabels.ContainsKey(strLabel))
                            if (htLabels[strLabel] != null)
                                aItemPath = (ArrayList)htLabels[strLabel];
                            else
                                aItemPath = new ArrayList();
                        else
                        {
                            aItemPath = new ArrayList();
                            htLabels.Add(strLabel, null);
                        }

                        aItemPath.Add(Matches[i].Groups[1].Value);

                        // The list is stored back every time. For an existing list this is the
                        // same object, and for a new list it replaces the null placeholder.
                        htLabels[strLabel] = aItemPath;
                    }
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }

        /// <summary>
        /// Builds htLabels from version history instead of label files. For a file, the first
        /// version yielded with a non-empty label decides the one label the file's path is added
        /// under, and later labels of that file are ignored. For a project, it recurses into each
        /// child that is not deleted, using the child's Spec as the next path.
        /// </summary>
        public string FillLabelsByAPI(string ItemPath)
        {
            int i=0;
             
            try
            {
                VSSItem VSSItem = VSS_Database.get_VSSItem(ItemPath, false);

                if (VSSItem.Type == (int)VSSITEM_TYPE.VSSITEM_FILE)
                {
                    foreach (VSSVersion VSSVersion in VSSItem.get_Versions(0))
                    {
                        // Application.DoEvents lets pending window messages, including UI event
                        // handlers, run in the middle of the walk.
                        if (i % 10 == 0) { Application.DoEvents(); }
                        
                        if (VSSVersion.Label.Length > 0)
                        {
                            // The label is trimmed before it is used as a key, so " v1 " and "v1"
                            // share one entry; FillLabels does not trim its keys.
                            string strLabel = VSSVersion.Label.Trim();
                            
                            ArrayList aItemPath = null;

                            if (htLabels == null) htLabels = new Hashtable();

                            if (htLabels.ContainsKey(strLabel))
                                if (htLabels[strLabel] != null)
                                    aItemPath = (ArrayList)htLabels[strLabel];
                                else
                                    aItemPath = new ArrayList();
                            else
                            {
                                aItemPath = new ArrayList();
                                htLabels.Add(strLabel, null);
                            }

                            aItemPath.Add(ItemPath);

                            htLabels[strLabel] = aItemPath;
                            // this file is done, on to the next one
                            break;
                        }
                    }
                        
                }
                else // It is a folder
                {
                    IVSSItems SS_Items = VSSItem.get_Items(false);
                    foreach(VSSItem SS_Item in SS_Items)
                    {
                        // The recursive call's error text is discarded, so a failing child neither
                        // stops its siblings nor gets reported.
                        FillLabelsByAPI(SS_Item.Spec);
                    }
                }    
            }
            catch (Exception e)
            {
                return e.ToString();
            }

            return "";
        }

        /// <summary>
        /// Adds to arrFound every path stored under strLabel that arrFound does not already hold,
        /// comparing by string value. The cache is filled with FillLabels only while htLabels is
        /// still null, so a later call with another ItemPath reuses the paths collected for the
        /// first one. An unknown label or an empty cache leaves arrFound unchanged and returns "".
        /// </summary>
        public string FindLabel(ref ArrayList arrFound, string ItemPath, string strLabel)
        {
            string ret = "";

            if (htLabels == null)
            {
                ret = FillLabels(ItemPath);
            }

            // A FillLabels error is returned before the cache is consulted.
            if (ret.Length > 0) return ret;

            if (htLabels != null && htLabels.ContainsKey(strLabel))
            {
                ArrayList aItems = (ArrayList)htLabels[strLabel];

                for (int i = 0; i < aItems.Count; i++)
                {
                    if (!arrFound.Contains(aItems[i]))
                    {
                        arrFound.Add(aItems[i]);
                    }
                }
            }

            return "";
        }
    }
}
