using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Calleno.OpenCNC;
using Calleno.MMICommon.AuthoManagerClass;

namespace Calleno.MMICommon
{
    /// <summary>
    /// Users, log-in and rights per action. The users are CALLENO (the maker of the controller),
    /// M (the machine maker), U (the machine's administrator), DEFAULT (nobody logged in) and the
    /// end users. An item of the rights list covers its own action and its children: a user's
    /// AuthoDictionary holds one flag per action, so "open" allows the item and its children,
    /// "display only" its children alone, "close" neither. Actions that no item covers are
    /// always allowed. Everything is kept in the plain XML file Paths.Dir.Param\Autho.xml, which
    /// is also the backup file.
    /// </summary>
    public class AuthoManager
    {
        public enum EItemSetType { Normal, AlwaybOpen }

        public delegate void OnUserChangedEventHandler(string userName);
        public static event OnUserChangedEventHandler OnUserChanged;

        private const string CALLENO = "CALLENO";
        private const string MAKER = "M";
        private const string ADMIN = "U";
        private const string DEFAULT = "DEFAULT";
        private const string END_USER = "EndUser";
        private const int MAX_LENGTH = 8;

        /// <summary>
        /// The actions the code checks, each its own item, when the file has none.
        /// </summary>
        private static readonly string[] m_szDefaultActions = {
            "EditAuthority", "EditProgram", "EditToolSet", "EditToolLength", "EditToolNose",
            "EditWorkPiece", "EditWorkShift", "EditSystemSet", "EditNetworkSet",
            "EditKernelServer", "EditRemoteServer", "EditSerialTuningParam", "EditHSHPParam",
            "EditHSHPLevel", "EditAutoToolInpMode", "EditAutoCenter", "EditTotalAcumPartCount",
            "EditAcumPartCount", "EditRequiredPartCount" };

        private static List<DefineAction> m_Actions;
        private static List<UserData> m_Users;
        private static string m_szCurrentUser = DEFAULT;
        private static Dictionary<string, string> m_ValidatedNumbers = new Dictionary<string, string>();
        private static Random m_Random = new Random();
        private static bool m_bUnreadable = false;

        public static string CurrentUser
        {
            get { return m_szCurrentUser; }
        }

        private static string XmlPath
        {
            get { return Paths.Dir.Param + "\\Autho.xml"; }
        }

        /// <summary>
        /// Loads the users (writing the first file when there is none) and logs everybody out.
        /// </summary>
        public static bool Init()
        {
            try
            {
                m_Users = null;
                Load();
                Save();
                SetCurrentUser(DEFAULT);
                return true;
            }
            catch (Exception)
            {
                // An unreadable file is kept as it is: nobody can log in and no action is
                // limited until it is mended.
                m_Actions = new List<DefineAction>();
                m_Users = new List<UserData>();
                m_bUnreadable = true;
                return false;
            }
        }

        /// <summary>
        /// Writes the current users and rights to the backup file and returns its path.
        /// </summary>
        public static string GetMakerBackupXml()
        {
            Load();
            Save();
            return XmlPath;
        }

        public static bool CheckActionValid(string szAction)
        {
            if (m_szCurrentUser == CALLENO || m_szCurrentUser == MAKER)
                return true;
            Load();
            UserData user = FindUser(m_szCurrentUser);
            bool bValid;
            if (user == null || !user.AuthoDictionary.TryGetValue(szAction, out bValid))
                return true;
            return bValid;
        }

        public static bool LogIn(string szName, string szPassword, ref string szMsg)
        {
            Load();
            UserData user = FindUser(szName);
            if (user == null || szName == DEFAULT)
            {
                szMsg = ResMap.Lookup("Autho::UserNotExist");
                return false;
            }
            // The controller maker's account answers a validated number with a code that this
            // manager can't check, so it is refused here.
            if (szName == CALLENO || szPassword != user.Password)
            {
                szMsg = ResMap.Lookup("Autho::PasswordError");
                return false;
            }
            SetCurrentUser(szName);
            return true;
        }

        public static void LogOut()
        {
            SetCurrentUser(DEFAULT);
        }

        public static bool ChangePassword(string szNowPassword, string szNewPassword, string szConfirmPassword, ref string szMsg)
        {
            Load();
            UserData user = FindUser(m_szCurrentUser);
            if (user == null || m_szCurrentUser == DEFAULT)
            {
                szMsg = ResMap.Lookup("Autho::NotLogIn");
                return false;
            }
            if (szNowPassword != user.Password)
            {
                szMsg = ResMap.Lookup("Autho::PasswordError");
                return false;
            }
            if (szNewPassword != szConfirmPassword)
            {
                szMsg = ResMap.Lookup("Autho::PasswordNotMatch");
                return false;
            }
            if (szNewPassword.Length > MAX_LENGTH)
            {
                szMsg = ResMap.Lookup("Autho::PasswordLengthIllegal");
                return false;
            }
            user.Password = szNewPassword;
            Save();
            return true;
        }

        /// <summary>
        /// A reset needs the code the machine maker gives for the validated number, which this
        /// manager can't check, so every reset is refused.
        /// </summary>
        public static bool ResetPassword(string szName, string szPassword, ref string szMsg)
        {
            szMsg = ResMap.Lookup("Autho::ResetPasswordFail");
            return false;
        }

        /// <summary>
        /// A random six-digit number per user, kept until the MMI restarts; "" for unknown names.
        /// </summary>
        public static string GetValidatedNumber(string szName)
        {
            Load();
            if (FindUser(szName) == null)
                return "";
            string szNumber;
            if (!m_ValidatedNumbers.TryGetValue(szName, out szNumber))
            {
                szNumber = m_Random.Next(100000, 1000000).ToString();
                m_ValidatedNumbers[szName] = szNumber;
            }
            return szNumber;
        }

        public static List<string> GetEndUserNameList()
        {
            Load();
            List<string> list = new List<string>();
            foreach (UserData user in m_Users)
            {
                if (user.Group == END_USER)
                    list.Add(user.Name);
            }
            return list;
        }

        /// <summary>
        /// A new end user starts with no password and the rights of DEFAULT.
        /// </summary>
        public static bool AddUser(string szName)
        {
            Load();
            UserData from = FindUser(DEFAULT);
            return AddEndUser(szName, "", from == null ? null : from.AuthoDictionary);
        }

        /// <summary>
        /// Fails only where its caller (Scr_AuthoManager.DoCopyUser) tries the next name: szNewName is
        /// taken. The copy keeps the source's password and rights (DEFAULT's if the source is gone); a
        /// name over the length that a rename allows is kept too.
        /// </summary>
        public static bool CopyUser(string szSourceName, string szNewName)
        {
            Load();
            if (FindUser(szNewName) != null)
                return false;
            UserData source = FindUser(szSourceName);
            UserData copy = new UserData(END_USER, szNewName);
            copy.Password = source == null ? "" : source.Password;
            UserData from = source != null ? source : FindUser(DEFAULT);
            if (from != null)
            {
                foreach (KeyValuePair<string, bool> pair in from.AuthoDictionary)
                    copy.AuthoDictionary[pair.Key] = pair.Value;
            }
            m_Users.Add(copy);
            Save();
            return true;
        }

        public static bool DeleteUser(string szName)
        {
            Load();
            UserData user = FindUser(szName);
            if (user == null || user.Group != END_USER)
                return false;
            m_Users.Remove(user);
            Save();
            if (m_szCurrentUser == szName)
                SetCurrentUser(DEFAULT);
            return true;
        }

        public static bool SetUserName(string szOldName, string szNewName, ref string szMsg)
        {
            Load();
            UserData user = FindUser(szOldName);
            if (user == null || user.Group != END_USER)
            {
                szMsg = ResMap.Lookup("Autho::UserNotExist");
                return false;
            }
            if (!isNameValid(szNewName))
            {
                szMsg = ResMap.Lookup("Autho::NameLengthIllegal");
                return false;
            }
            if (FindUser(szNewName) != null)
            {
                szMsg = ResMap.Lookup("Autho::NameExist");
                return false;
            }
            user.Name = szNewName;
            Save();
            if (m_szCurrentUser == szOldName)
                SetCurrentUser(szNewName);
            return true;
        }

        public static bool SetUserPassword(string szName, string szPassword, ref string szMsg)
        {
            Load();
            UserData user = FindUser(szName);
            if (user == null || szName == CALLENO)
            {
                szMsg = ResMap.Lookup("Autho::UserNotExist");
                return false;
            }
            if (szPassword.Length > MAX_LENGTH)
            {
                szMsg = ResMap.Lookup("Autho::PasswordLengthIllegal");
                return false;
            }
            user.Password = szPassword;
            Save();
            return true;
        }

        public static string GetUserPassword(string szName)
        {
            Load();
            UserData user = FindUser(szName);
            return (user == null || szName == CALLENO) ? "" : user.Password;
        }

        /// <summary>
        /// The item names in the order of their Index.
        /// </summary>
        public static List<string> GetActionList()
        {
            Load();
            List<string> list = new List<string>();
            foreach (DefineAction action in m_Actions)
                list.Add(action.Name);
            return list;
        }

        /// <summary>
        /// An item without children is only open or closed.
        /// </summary>
        public static EItemSetType GetItemSetType(string szAction)
        {
            Load();
            DefineAction action = FindAction(szAction);
            if (action != null && GetChildren(action).Length > 0)
                return EItemSetType.Normal;
            return EItemSetType.AlwaybOpen;
        }

        /// <summary>
        /// One value per item: 0 close, 1 display only (open for an AlwaybOpen item), 2 open.
        /// Null for an unknown user.
        /// </summary>
        public static List<int> GetItemValue(string szName, List<string> szActionList)
        {
            Load();
            UserData user = FindUser(szName);
            if (user == null)
                return null;
            List<int> list = new List<int>();
            foreach (string szAction in szActionList)
            {
                DefineAction action = FindAction(szAction);
                int nValue = 0;
                if (action != null && isAllowed(user, action.Name))
                    nValue = (GetChildren(action).Length > 0) ? 2 : 1;
                else if (action != null)
                {
                    foreach (string szChild in GetChildren(action))
                    {
                        if (isAllowed(user, szChild))
                            nValue = 1;
                    }
                }
                list.Add(nValue);
            }
            return list;
        }

        public static bool SetItemValue(string szName, string szAction, int nValue, ref string szMsg)
        {
            Load();
            UserData user = FindUser(szName);
            DefineAction action = FindAction(szAction);
            if (user == null || user.Group == "Calleno" || user.Group == "Maker" || action == null)
            {
                szMsg = ResMap.Lookup("Autho::Error");
                return false;
            }
            string[] szChildren = GetChildren(action);
            user.AuthoDictionary[action.Name] = (szChildren.Length > 0) ? (nValue >= 2) : (nValue >= 1);
            foreach (string szChild in szChildren)
                user.AuthoDictionary[szChild] = (nValue >= 1);
            Save();
            return true;
        }

        #region Private Method
        private static void SetCurrentUser(string szName)
        {
            m_szCurrentUser = szName;
            if (OnUserChanged != null)
                OnUserChanged(szName);
        }

        private static bool AddEndUser(string szName, string szPassword, Dictionary<string, bool> rights)
        {
            if (!isNameValid(szName) || FindUser(szName) != null)
                return false;
            UserData user = new UserData(END_USER, szName);
            user.Password = szPassword;
            if (rights != null)
            {
                foreach (KeyValuePair<string, bool> pair in rights)
                    user.AuthoDictionary[pair.Key] = pair.Value;
            }
            m_Users.Add(user);
            Save();
            return true;
        }

        private static bool isNameValid(string szName)
        {
            return szName.Length > 0 && szName.Length <= MAX_LENGTH
                && szName != CALLENO && szName != MAKER && szName != ADMIN && szName != DEFAULT;
        }

        private static bool isAllowed(UserData user, string szAction)
        {
            bool bValid;
            return !user.AuthoDictionary.TryGetValue(szAction, out bValid) || bValid;
        }

        private static UserData FindUser(string szName)
        {
            foreach (UserData user in m_Users)
            {
                if (user.Name == szName)
                    return user;
            }
            return null;
        }

        private static DefineAction FindAction(string szName)
        {
            foreach (DefineAction action in m_Actions)
            {
                if (action.Name == szName)
                    return action;
            }
            return null;
        }

        private static string[] GetChildren(DefineAction action)
        {
            return action.Children.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Reads the file once. Without it: the default items, and the four fixed users with no
        /// password, where only M and U may edit the rights.
        /// </summary>
        private static void Load()
        {
            if (m_Users != null)
                return;
            m_Actions = new List<DefineAction>();
            List<UserData> users = new List<UserData>();
            if (File.Exists(XmlPath))
            {
                XmlDocument doc = new XmlDocument();
                using (StreamReader reader = new StreamReader(XmlPath))
                    doc.Load(reader);
                foreach (XmlElement node in doc.DocumentElement.SelectNodes("Action"))
                    m_Actions.Add(new DefineAction(node.GetAttribute("Name"), node.GetAttribute("Index"), node.GetAttribute("Children")));
                foreach (XmlElement node in doc.DocumentElement.SelectNodes("User"))
                {
                    UserData user = new UserData(node.GetAttribute("Group"), node.GetAttribute("Name"));
                    user.Password = node.GetAttribute("Password");
                    foreach (XmlElement right in node.SelectNodes("Right"))
                        user.AuthoDictionary[right.GetAttribute("Action")] = (right.GetAttribute("Value") == "true");
                    users.Add(user);
                }
                m_Actions.Sort(delegate (DefineAction a, DefineAction b) { return IndexOf(a).CompareTo(IndexOf(b)); });
            }
            else
            {
                for (int i = 0; i < m_szDefaultActions.Length; i++)
                    m_Actions.Add(new DefineAction(m_szDefaultActions[i], (i + 1).ToString(), ""));
                users.Add(new UserData("Calleno", CALLENO));
                users.Add(new UserData("Maker", MAKER));
                users.Add(new UserData("Admin", ADMIN));
                users.Add(new UserData("Default", DEFAULT));
                users[3].AuthoDictionary["EditAuthority"] = false;
            }
            m_Users = users;
        }

        private static int IndexOf(DefineAction action)
        {
            int nIndex;
            return int.TryParse(action.Index, out nIndex) ? nIndex : int.MaxValue;
        }

        private static void Save()
        {
            if (m_bUnreadable)
                return;
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Autho");
            doc.AppendChild(root);
            foreach (DefineAction action in m_Actions)
            {
                XmlElement node = doc.CreateElement("Action");
                node.SetAttribute("Name", action.Name);
                node.SetAttribute("Index", action.Index);
                node.SetAttribute("Children", action.Children);
                root.AppendChild(node);
            }
            foreach (UserData user in m_Users)
            {
                XmlElement node = doc.CreateElement("User");
                node.SetAttribute("Group", user.Group);
                node.SetAttribute("Name", user.Name);
                node.SetAttribute("Password", user.Password);
                foreach (KeyValuePair<string, bool> pair in user.AuthoDictionary)
                {
                    XmlElement right = doc.CreateElement("Right");
                    right.SetAttribute("Action", pair.Key);
                    right.SetAttribute("Value", pair.Value ? "true" : "false");
                    node.AppendChild(right);
                }
                root.AppendChild(node);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(XmlPath));
            doc.Save(XmlPath);
        }
        #endregion
    }
}
