using System.Xml;
using System.Web.Services.Protocols;
using LanveTec.ENFramework;
using System.IO;
using System;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;





namespace LanveTec.ENFramework.Client
{

    /// <summary>
    /// One instance serves one ENCConnection, and every path below is built from that connection's
    /// current DBGuid and LoggedInUserKey, so paths point elsewhere if those change. The cached
    /// documents are filled on first use and kept for the life of the instance; only SaveGlobals
    /// swaps one of them for a new document.
    /// </summary>
    public class OfflineConnection
    {
        /// <summary>
        /// Root of all offline storage: a fixed "ENOffline" folder under the temp path of the
        /// current Windows account, shared by every database and every person who logs in under
        /// that account.
        /// </summary>
        private string OfflinePath
        {
            get
            {
                return Path.Combine(Path.GetTempPath(), "ENOffline");
            }
        }

        /// <summary>
        /// One folder per database, named by the connection's DBGuid; LoadPeople checks DBGuid for
        /// null before using this property, because Path.Combine throws ArgumentNullException on a
        /// null segment.
        /// </summary>
        private string DBGuidPath
        {
            get
            {
                return Path.Combine(OfflinePath, mConnection.DBGuid);
            }
        }

        /// <summary>
        /// People.enxml sits at database level, so every person who has logged in on this account
        /// shares one people list; it is read and written under fileMutex.
        /// </summary>
        private string PeopleDocumentPath
        {
            get
            {
                return Path.Combine(DBGuidPath, "People.enxml");
            }
        }

        /// <summary>
        /// Globals.enxml is also shared at database level and is the only source IsDataEncrypted
        /// consults.
        /// </summary>
        private string GlobalsDocumentPath
        {
            get
            {				
                return Path.Combine(DBGuidPath, "Globals.enxml");
            }
        }

        /// <summary>
        /// Per-person folder named by the string form of LoggedInUserKey; the collection index,
        /// reference index, person parameters, field settings and all collection folders live below
        /// it, so none of them can be located before someone is logged in.
        /// </summary>
        private string PersonFolderPath
        {
            get
            {
                return Path.Combine(DBGuidPath, mConnection.LoggedInUserKey.ToString());
            }
        }

        /// <summary>
        /// Folder name is "C" plus the offline key as eight uppercase hex digits, so offline key 26
        /// gives "C0000001A" and offline key 1 gives "C00000001".
        /// </summary>
        private string GetCollectionFolderPath(int offlineKey)
        {
            return Path.Combine(PersonFolderPath, "C" + string.Format("{0:X8}", offlineKey));
        }

        /// <summary>
        /// Overload for a live collection; it throws for a null collection or a collection whose
        /// OfflineKey is still null, which is the state Mirror treats as not yet stored on this
        /// computer.
        /// </summary>
        private string GetCollectionFolderPath(ENCCollection collection)
        {
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			if (collection.OfflineKey == null)
			{
				throw new ArgumentNullException("collection.OfflineKey");
			}
            return GetCollectionFolderPath(collection.OfflineKey.Value);
        }

        /// <summary>
        /// Person-level parameters file, written by both SavePersonParameters overloads and read by
        /// GetPersonParameters.
        /// </summary>
        private string PersonParametersPath
        {
            get
            {
                return Path.Combine(PersonFolderPath, "PersonParameters.enxml");
            }
        }

        /// <summary>
        /// Person-level field settings file, loaded into personFieldConfigDocument and saved
        /// directly by MirrorPersonFieldConfig.
        /// </summary>
        private string PersonFieldConfigPath
        {
            get
            {
                return Path.Combine(PersonFolderPath, "PersonFieldConfig.enxml");
            }
        }

        /// <summary>
        /// Section-cell folder inside the owning collection's folder, named "SC" plus the section
        /// key and field key in eight hex digits each; section 5 and field 300 give
        /// "SC00000005-0000012C". The cast means the owning collection must be an ENCCollection
        /// that already has an offline key.
        /// </summary>
        private string GetSectionCellFolderPath(ISectionCell sectionCell)
        {
            return Path.Combine(GetCollectionFolderPath((ENCCollection)sectionCell.Section.SectionSet.Collection), string.Format("SC{0:X8}-{1:X8}", sectionCell.Section.Key.Value, sectionCell.Field.Key.Value));
        }

        /// <summary>
        /// Same name with ".enxml" appended, as a file beside that folder; grid contents go in this
        /// file while table cells go inside the folder.
        /// </summary>
        private string GetSectionCellPath(ISectionCell sectionCell)
        {
            return Path.Combine(GetCollectionFolderPath((ENCCollection)sectionCell.Section.SectionSet.Collection), string.Format("SC{0:X8}-{1:X8}.enxml", sectionCell.Section.Key.Value, sectionCell.Field.Key.Value));
        }

        /// <summary>
        /// Table-cell file name "TC" plus row and column as eight hex digits each, joined by '-';
        /// CheckOfflineTableCellData depends on this exact shape when it lists a row's files and
        /// parses the column back out of the name.
        /// </summary>
        private string GetTableCellPath(ISectionCell sectionCell, int row, int col)
        {
            return Path.Combine(GetSectionCellFolderPath(sectionCell), string.Format("TC{0:X8}-{1:X8}.enxml", row, col));
        }

        /// <summary>
        /// Collection index: one offlineCollection element per cached collection, carrying
        /// offlineKey, optional online key, name, type, lastActionKey, hasChanges and a root
        /// summary, plus the nextOfflineKey counter on the root.
        /// </summary>
        private string CollectionsPath
        {
            get
            {
                return Path.Combine(PersonFolderPath, "Collections.enxml");
            }
        }

        /// <summary>
        /// Data file for one collection, holding a collection wrapper around the collection's
        /// element, encrypted when NeedEncryption is true at write time.
        /// </summary>
        private string GetCollectionDataPath(int offlineKey)
        {
            return Path.Combine(GetCollectionFolderPath(offlineKey), "CollectionData.enxml");
        }

        /// <summary>
        /// Pending offline edits for one collection as a command document plus text descriptions;
        /// its presence, together with hasChanges in the index, marks a collection as edited
        /// offline.
        /// </summary>
        private string GetCollectionChangesPath(int offlineKey)
        {
            return Path.Combine(GetCollectionFolderPath(offlineKey), "Changes.enxml");
        }

        /// <summary>
        /// Inbox sections for one collection, kept in their own file because EncryptOfflineData
        /// strips the inbox from the data file.
        /// </summary>
        private string GetCollectionInboxPath(int offlineKey)
        {
            return Path.Combine(GetCollectionFolderPath(offlineKey), "CollectionInbox.enxml");
        }

        /// <summary>
        /// Reference index: one offlineReference per parent-to-child link, addressed by offline
        /// keys and, once known online, by key and targetKey with a copy of the reference data as a
        /// child.
        /// </summary>
        private string ReferencesPath
        {
            get
            {
                return Path.Combine(PersonFolderPath, "References.enxml");
            }
        }

        /// <summary>
        /// Lazy caches: null means not yet loaded. Each Load* method creates and fills one on first
        /// call and returns its DocumentElement; edits made through that element reach disk only
        /// when the matching Save* method, or a direct Save, runs later.
        /// </summary>
        private XmlDocument peopleDocument;
        private XmlDocument globalsDocument;
        private XmlDocument personFieldConfigDocument;
        private XmlDocument collectionsDocument;
        private XmlDocument referencesDocument;

        /// <summary>
        /// Unnamed, so it only serialises threads inside this process. Only the people and globals
        /// files are read and written while holding it; every other file here is accessed without
        /// it.
        /// </summary>
        private static Mutex fileMutex = new System.Threading.Mutex();

        /// <summary>
        /// Creates the temp root and then the database folder when either is missing; the person
        /// and collection checks below call this first, so each check leaves the whole chain of
        /// folders above it in place.
        /// </summary>
        private void CheckDBGuidPath()
        {
            string offlinePath = OfflinePath;
            if (!Directory.Exists(offlinePath))
            {
                Directory.CreateDirectory(offlinePath);
            }
            string dbGuidPath = DBGuidPath;
            if (!Directory.Exists(dbGuidPath))
            {
                Directory.CreateDirectory(dbGuidPath);
            }
        }

        /// <summary>
        /// Calling this alone is enough before writing any person-level file, because it creates
        /// the database folder chain first.
        /// </summary>
        private void CheckPersonFolderPath()
        {
            CheckDBGuidPath();
            string folderPath = PersonFolderPath;
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Creates every folder from the temp root down to this collection's folder, so
        /// SaveCollectionData and SaveInboxData can call it right before writing.
        /// </summary>
        private void CheckCollectionFolderPath(int offlineKey)
        {
            CheckPersonFolderPath();
            string folderPath = GetCollectionFolderPath(offlineKey);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Expects a collection that already has an offline key; it reads the key's Value directly.
        /// </summary>
        private void CheckCollectionFolderPath(ENCCollection collection)
        {
            CheckCollectionFolderPath(collection.OfflineKey.Value);
        }

        /// <summary>
        /// Builds the collection folder chain first, then the section-cell folder that holds
        /// table-cell files.
        /// </summary>
        private void CheckSectionCellFolderPath(ISectionCell sectionCell)
        {
            CheckCollectionFolderPath((ENCCollection)sectionCell.Section.SectionSet.Collection);
            string folderPath = GetSectionCellFolderPath(sectionCell);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Returns the cached people root, loading it on first call; an unreadable file is treated
        /// like a missing one and yields an empty "people" element that is only written back if
        /// SavePeople runs later.
        /// </summary>
        private XmlElement LoadPeople()
        {
            if (peopleDocument == null)
            {
                peopleDocument = new XmlDocument();
                try
                {
                    // if there is no DBGuid, there are no offline people
                    if (mConnection.DBGuid == null)
                    {
                        // creating an "empty" set
                        peopleDocument.AppendChild(peopleDocument.CreateElement("people"));
                    }
                    else
                    {
                        // The database folder is created even when the people file is absent, so a
                        // later SavePeople has a folder to write into.
                        CheckDBGuidPath();
                        if (File.Exists(PeopleDocumentPath))
                        {
                            // The mutex is held only across the file read itself, not across
                            // building the empty fallback.
                            fileMutex.WaitOne();
                            try
                            {
                                peopleDocument.Load(PeopleDocumentPath);
                            }
                            finally
                            {
                                fileMutex.ReleaseMutex();
                            }
                        }
                        else
                        {
                            peopleDocument.AppendChild(peopleDocument.CreateElement("people"));
                        }
                    }
                }
                catch (XmlException)
                {
                    // A parse failure leaves an empty people list, so every offline login then
                    // fails until SetPerson records the person again.
                    peopleDocument.AppendChild(peopleDocument.CreateElement("people"));
                }
            }

            return peopleDocument.DocumentElement;
        }

        /// <summary>
        /// Writes only when LoadPeople has already created the document; SetPerson always loads
        /// before it saves. The write needs DBGuid, since PeopleDocumentPath is built from it.
        /// </summary>
        private void SavePeople()
        {
            if (peopleDocument != null)
            {
                fileMutex.WaitOne();
                try
                {
                    peopleDocument.Save(PeopleDocumentPath);
                }
                finally
                {
                    fileMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Same pattern as LoadPeople with a "globals" root, but it builds the database folder path
        /// without first checking DBGuid.
        /// </summary>
        internal XmlElement LoadGlobals()
        {
            if (globalsDocument == null)
            {
                globalsDocument = new XmlDocument();
                CheckDBGuidPath();
                try
                {
                    if (File.Exists(GlobalsDocumentPath))
                    {
                        fileMutex.WaitOne();
                        try
                        {
                            globalsDocument.Load(GlobalsDocumentPath);
                        }
                        finally
                        {
                            fileMutex.ReleaseMutex();
                        }
                    }
                    else
                    {
                        globalsDocument.AppendChild(globalsDocument.CreateElement("globals"));
                    }
                }
                catch (XmlException)
                {
                    globalsDocument.AppendChild(globalsDocument.CreateElement("globals"));
                }
            }

            return globalsDocument.DocumentElement;
        }

        /// <summary>
        /// Replaces the cache with a new document holding a deep copy of the given element, so the
        /// next LoadGlobals or IsDataEncrypted reads exactly what was just saved without going back
        /// to disk.
        /// </summary>
        internal void SaveGlobals(XmlElement globalsElement)
        {
			globalsDocument = new XmlDocument();
			globalsDocument.AppendChild(globalsDocument.ImportNode(globalsElement, true));
            fileMutex.WaitOne();
            try
            {
                globalsDocument.Save(GlobalsDocumentPath);
            }
            finally
            {
                fileMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same lazy pattern with a "personFields" root; CheckPersonFolderPath runs first so
        /// MirrorPersonFieldConfig can later save into an existing folder.
        /// </summary>
        internal XmlElement LoadPersonFieldConfig()
        {
            if (personFieldConfigDocument == null)
            {
                personFieldConfigDocument = new XmlDocument();
                CheckPersonFolderPath();
                try
                {
                    if (File.Exists(PersonFieldConfigPath))
                    {
                        personFieldConfigDocument.Load(PersonFieldConfigPath);
                    }
                    else
                    {
                        personFieldConfigDocument.AppendChild(personFieldConfigDocument.CreateElement("personFields"));
                    }
                }
                catch (XmlException)
                {
                    personFieldConfigDocument.AppendChild(personFieldConfigDocument.CreateElement("personFields"));
                }
            }

            return personFieldConfigDocument.DocumentElement;
        }

        /// <summary>
        /// Same lazy pattern with a "collections" root; it also guarantees a nextOfflineKey
        /// attribute, so offline keys start at 1 for a fresh index.
        /// </summary>
        internal XmlElement LoadCollections()
        {
            if (collectionsDocument == null)
            {
                collectionsDocument = new XmlDocument();
                CheckPersonFolderPath();
                try
                {
                    if (File.Exists(CollectionsPath))
                    {
                        collectionsDocument.Load(CollectionsPath);
                    }
                    else
                    {
                        collectionsDocument.AppendChild(collectionsDocument.CreateElement("collections"));
                    }
                }
                catch(XmlException)
                {
                    collectionsDocument.AppendChild(collectionsDocument.CreateElement("collections"));
                }
                // The default is added in memory only and persists when SaveCollections next runs,
                // which every path that consumes a key does.
                if (!collectionsDocument.DocumentElement.HasAttribute("nextOfflineKey"))
                {
                    collectionsDocument.DocumentElement.SetAttribute("nextOfflineKey", "1");
                }
            }

            return collectionsDocument.DocumentElement;
        }

        /// <summary>
        /// Writes only when the index has been loaded; LoadCollections has already created the
        /// person folder by then. Log lines bracket the write, which can be slow because the index
        /// carries a root summary for every collection.
        /// </summary>
        private void SaveCollections()
        {
            if (collectionsDocument != null)
            {
                mConnection.WriteLogStream("Save Collections Start");
                collectionsDocument.Save(CollectionsPath);
                mConnection.WriteLogStream("Save Collections End");
            }
        }

        /// <summary>
        /// Read-and-increment counter: each get returns the current value and bumps the attribute,
        /// so "7" returns 7 and leaves "8". Every read uses up a key, and the bump survives only if
        /// SaveCollections runs afterwards.
        /// </summary>
        private int NextCollectionOfflineKey
        {
            get
            {
                XmlElement collectionsElement = LoadCollections();
                // int.Parse throws FormatException if the attribute has been changed to something
                // non-numeric.
                int result = int.Parse(collectionsElement.GetAttribute("nextOfflineKey"));
                collectionsElement.SetAttribute("nextOfflineKey", (result + 1).ToString());
                return result;
            }
        }

        /// <summary>
        /// Same lazy pattern with a "references" root.
        /// </summary>
        internal XmlElement LoadReferences()
        {
            if (referencesDocument == null)
            {
                referencesDocument = new XmlDocument();
                CheckPersonFolderPath();
                try
                {
                    if (File.Exists(ReferencesPath))
                    {
                        referencesDocument.Load(ReferencesPath);
                    }
                    else
                    {
                        referencesDocument.AppendChild(referencesDocument.CreateElement("references"));
                    }
                }
                catch (XmlException)
                {
                    referencesDocument.AppendChild(referencesDocument.CreateElement("references"));
                }
            }

            return referencesDocument.DocumentElement;
        }

        /// <summary>
        /// Writes only when the reference index has been loaded, with log lines around the write.
        /// </summary>
        private void SaveReferences()
        {
            if (referencesDocument != null)
            {
                mConnection.WriteLogStream("Save References Start");
                referencesDocument.Save(ReferencesPath);
                mConnection.WriteLogStream("Save References End");
            }
        }

        #region Constructors

        /// <summary>
        /// Only stores the connection; no file is touched until the first Load* or Save* call.
        /// </summary>
        internal OfflineConnection(ENCConnection connection)
        {
            mConnection = connection;
        }

        #endregion

        #region Privates

        /// <summary>
        /// The same parameter name is read two ways: NeedEncryption asks the live connection,
        /// IsDataEncrypted reads the copy stored in the globals file.
        /// </summary>
        private const string kEncryptOfflineData = "Encrypt Offline Data";

        ENCConnection mConnection;
        /// <summary>
        /// Records or refreshes the offline login entry for a person after an online login. Login
        /// ID and password are upper-cased before they are stored or hashed, so offline login
        /// ignores case in both. A new entry stores key, login ID, salted hash and homeKey; an
        /// existing entry is rewritten only when the login ID changed or the stored value fails
        /// IsSaltedHashOf. A stored value without ':' always fails that check, so such an entry is
        /// rewritten in the salted form on the next online login. homeKey is written only when the
        /// entry is created.
        /// </summary>
        internal void SetPerson(IPerson person, string password)
        {
            XmlElement peopleElement = LoadPeople();
            // The entry is looked up by person key rather than login ID, so a renamed login
            // updates the same entry instead of adding a second one.
            XmlElement personElement = (XmlElement)peopleElement.SelectSingleNode(string.Format("person[@key=\"{0}\"]", person.Key.ToString()));
            if (personElement == null)
            {
                personElement = peopleElement.OwnerDocument.CreateElement("person");
                personElement.SetAttribute("key", person.Key.ToString());
                personElement.SetAttribute("loginID", person.UserName.ToUpperInvariant());
                personElement.SetAttribute("password", GetSaltedHash(password.ToUpperInvariant()));
                personElement.SetAttribute("homeKey", ((ENCPerson)person).HomeCollectionKey.ToString());
                peopleElement.AppendChild(personElement);
                SavePeople();
            }
            else if (personElement.GetAttribute("loginID") != person.UserName.ToUpperInvariant() ||
                !IsSaltedHashOf(personElement.GetAttribute("password"), password.ToUpperInvariant()))
            {
                // Each rewrite draws a new salt, so the stored string changes even when the
                // password is the same.
                personElement.SetAttribute("loginID", person.UserName.ToUpperInvariant());
                personElement.SetAttribute("password", GetSaltedHash(password.ToUpperInvariant()));
                SavePeople();
            }

        }

        /// <summary>
        /// Evaluated from the connection's current parameter on every call, so encrypt and decrypt
        /// decisions follow the setting at the moment of the call, not the one in force when a file
        /// was written.
        /// </summary>
        private bool NeedEncryption
        {
            get
            {
                return ENXmlConvert.ToBoolean(mConnection.GetParameterValue(kEncryptOfflineData), true);
            }
        }

        /// <summary>
        /// Answers from the cached globals: a parameter element whose name attribute matches
        /// kEncryptOfflineData, read from its data attribute; when no such element exists the
        /// answer is true.
        /// </summary>
        internal bool IsDataEncrypted
        {
            get
            {
                XmlElement globalsElement = LoadGlobals();
                XmlElement parameterElement = (XmlElement)globalsElement.SelectSingleNode("parameter[@name = \"" + kEncryptOfflineData + "\"]");
                if (parameterElement == null)
                {
                    return true;
                }
                return ENXmlConvert.ToBoolean(parameterElement.GetAttribute("data"));
            }
        }

        /// <summary>
        /// Unsalted SHA-1 of the UTF-8 bytes written as 40 uppercase hex characters;
        /// GetOfflinePersonKey compares stored values against it for both the typed and the
        /// upper-cased password.
        /// </summary>
        private string GetHash(string password)
        {
            byte[] plainBytes = System.Text.Encoding.UTF8.GetBytes(password.ToCharArray());
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            byte[] hash = sha1.ComputeHash(plainBytes);
            StringBuilder builder = new StringBuilder();
            foreach (byte b in hash)
            {
                builder.Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// PBKDF2 iteration count; it is not stored with each hash, so changing it makes every
        /// salted hash already in the people file fail IsSaltedHashOf.
        /// </summary>
        private const int kHashIterations = 10000;

        // the hash that SetPerson stores, "salt:hash"; GetHash gives what stores written before it hold
        private string GetSaltedHash(string password)
        {
            // A fresh 16-byte random salt per call means hashing the same password twice gives
            // different strings, so checks must go through IsSaltedHashOf rather than comparing
            // two fresh hashes.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return GetSaltedHash(password, salt);
        }

        /// <summary>
        /// Derives 32 bytes with PBKDF2 over SHA-256 and returns "base64(salt):base64(key)"; a
        /// 16-byte salt encodes to 24 characters and the 32-byte key to 44, so each stored value is
        /// 69 characters.
        /// </summary>
        private string GetSaltedHash(string password, byte[] salt)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, kHashIterations, HashAlgorithmName.SHA256))
            {
                return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(pbkdf2.GetBytes(32));
            }
        }

        /// <summary>
        /// Splits at the first ':', decodes the salt from the part before it, recomputes with that
        /// salt and compares the whole strings. A value with no ':' or a ':' at position 0 returns
        /// false without decoding; a salt part that is not valid Base64 makes
        /// Convert.FromBase64String throw FormatException.
        /// </summary>
        private bool IsSaltedHashOf(string hash, string password)
        {
            int separator = hash.IndexOf(':');
            return separator > 0 && hash == GetSaltedHash(password, Convert.FromBase64String(hash.Substring(0, separator)));
        }

        /// <summary>
        /// Makes sure the reference index holds an up-to-date entry for one online reference, and
        /// saves only when something changed.
        /// </summary>
        internal void Mirror(IReference reference, bool isReconciling)
        {
            XmlElement referencesElement = LoadReferences();
            XmlElement referenceNode;
            // While reconciling, the entry is found by the target's offline key, because a
            // reference created offline has no key attribute until this call adds one; otherwise
            // it is found by the reference's own key.
            if (isReconciling)
            {
                referenceNode = (XmlElement)referencesElement.SelectSingleNode(string.Format("offlineReference[@offlineTargetKey=\"{0}\"]", ((ENCCollection)reference.Target).OfflineKey.ToString()));
            }
            else
            {
                referenceNode = (XmlElement)referencesElement.SelectSingleNode(string.Format("offlineReference[@key=\"{0}\"]", reference.Key.ToString()));
            }
            bool needSave = false;
            if (referenceNode == null)
            {
                // A missing entry is appended using the container's and target's offline keys,
                // which must both already exist; Index is 0-based and stored positions are
                // 1-based, so Index 0 is stored as 1.
                Key collectionKey = ((ENCCollection)reference.Container).OfflineKey;
                referenceNode = AppendOfflineReference(collectionKey.Value, ((ENCCollection)reference.Target).OfflineKey.Value, reference.Index + 1, reference.Name);
                needSave = true;
            }
            // The key, targetKey and reference data child are filled here, including for an entry
            // that was just appended.
            if (AddReferenceParameters(reference, referenceNode))
            {
                needSave = true;
            }
            if (needSave)
            {
                SaveReferences();
            }
        }


        /// <summary>
        /// Copies key, targetKey, 1-based position and name onto the entry and keeps a single
        /// "reference" child holding the reference's "offline" data; returns true when any of these
        /// changed so the caller knows to save.
        /// </summary>
        private bool AddReferenceParameters(IReference reference, XmlElement referenceNode)
        {
            bool needSave = false;
            if (referenceNode.GetAttribute("key") != reference.Key.ToString())
            {
                referenceNode.SetAttribute("key", reference.Key.ToString());
                needSave = true;
            }
            if (referenceNode.GetAttribute("targetKey") != reference.Target.Key.ToString())
            {
                referenceNode.SetAttribute("targetKey", reference.Target.Key.ToString());
                needSave = true;
            }
            if (referenceNode.GetAttribute("position") != (reference.Index + 1).ToString())
            {
                referenceNode.SetAttribute("position", (reference.Index + 1).ToString());
                needSave = true;
            }
            if (referenceNode.GetAttribute("name") != reference.Name)
            {
                referenceNode.SetAttribute("name", reference.Name);
                needSave = true;
            }
            // First time: the data is appended straight into the entry.
            if (referenceNode.SelectSingleNode("reference") == null)
            {
                reference.AppendData(referenceNode, "offline");
                needSave = true;
            }
            else
            {
                // The new data is rendered into a scratch document so it can be compared with the
                // stored copy before deciding to replace it; only key, name, path, collectionKey
                // and targetKey are compared, so a difference in any other attribute or child
                // leaves the stored copy as it is.
                XmlDocument temp = new XmlDocument();
                XmlElement root = temp.CreateElement("root");
                XmlElement newReferenceElement = reference.AppendData(root, "offline");
                XmlElement oldReferenceElement = (XmlElement)referenceNode.SelectSingleNode("reference");

                if (newReferenceElement.GetAttribute("key") != oldReferenceElement.GetAttribute("key") ||
                    newReferenceElement.GetAttribute("name") != oldReferenceElement.GetAttribute("name") ||
                    newReferenceElement.GetAttribute("path") != oldReferenceElement.GetAttribute("path") ||
                    newReferenceElement.GetAttribute("collectionKey") != oldReferenceElement.GetAttribute("collectionKey") ||
                    newReferenceElement.GetAttribute("targetKey") != oldReferenceElement.GetAttribute("targetKey")   )
                {
                    // The old child is removed before the new one is imported, keeping exactly one
                    // "reference" child, which SelectSingleNode("reference") elsewhere relies on.
                    referenceNode.RemoveChild(referenceNode.SelectSingleNode("reference"));
                    referenceNode.AppendChild(referenceNode.OwnerDocument.ImportNode(newReferenceElement, true));
                    needSave = true;
                }
            }
            return needSave;
        }

        /// <summary>
        /// Stores or refreshes the offline copy of a live collection, keyed by whether it already
        /// has an offline key and an index entry.
        /// </summary>
        internal void Mirror(ENCCollection collection)
        {
            // A null offline key means the collection has never been stored here; InsertCollection
            // gives it the next offline key and writes its data and inbox files.
            if (collection.OfflineKey == null)
            {
                // new to this computer
                InsertCollection(GetCollectionData(collection), collection.Key.Value);
                // InsertCollection has already written the data file, which creates the folders;
                // the index is saved after that.
                CheckPersonFolderPath();
                SaveCollections();
            }
            else
            {
                XmlElement collectionsElement = LoadCollections();
                XmlElement collectionElement = (XmlElement)collectionsElement.SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", collection.OfflineKey.Value));
                if (collectionElement != null)
                {
                    if (!collection.IsAuditable)
                    {
                        UpdateCollectionData(collectionElement, collection);
                    }
                    else
                    {
                        // Non-auditable collections are rewritten on every call; auditable ones
                        // only when the stored lastActionKey is missing or differs from
                        // MaxActionKey, so a stored "120" against 121 triggers a refresh and "121"
                        // does not.
                        if ( (! collectionElement.HasAttribute("lastActionKey")) || int.Parse(collectionElement.GetAttribute("lastActionKey")) != collection.MaxActionKey.Value)
                        {
                            UpdateCollectionData(collectionElement, collection);
                        }
                    }
                }
                else
                {
                    // new to offline
                    InsertCollection(GetCollectionData(collection), collection.Key.Value);
                    CheckPersonFolderPath();
                    SaveCollections();
                }
            }
        }

        /// <summary>
        /// Overwrites the offline copy with the collection's current in-memory state: key,
        /// lastActionKey and name on the index entry, the root summary, the data and inbox files,
        /// and the index itself. It also clears hasChanges and deletes the Changes file, so any
        /// offline edits not yet sent are dropped.
        /// </summary>
        private void UpdateCollectionData(XmlElement collectionElement, ENCCollection collection)
        {
            XmlElement rootData = GetCollectionData(collection);

            // A collection created offline has no online key yet; the attribute stays absent,
            // which ReconcileCollections reads as "new offline".
            if (collection.Key != null)
            {
                collectionElement.SetAttribute("key", collection.Key.ToString());
            }
            collectionElement.SetAttribute("lastActionKey", collection.MaxActionKey.ToString());
            collectionElement.SetAttribute("name", collection.Name);
            if (collectionElement.HasAttribute("hasChanges"))
            {
                collectionElement.RemoveAttribute("hasChanges");
            }
            // The summary is built from the same element that is then written, so index and data
            // file describe the same state.
            AppendCollectionRootData(collectionElement, rootData);
            SaveCollectionData(collection.OfflineKey.Value, rootData);
            SaveInboxData(collection.OfflineKey.Value, rootData);
            DeleteCollectionChanges(collection.OfflineKey.Value);
            SaveCollections();
        }

        /// <summary>
        /// Renders the collection at "startup" depth into a scratch root and returns its first
        /// child, which is the collection's own element; callers import it into their own document.
        /// </summary>
        private XmlElement GetCollectionData(ICollection collection)
        {
            XmlDocument temp = new XmlDocument();
            XmlElement root = temp.CreateElement("root");
            // Section types render themselves as ENCSectionType; every other collection goes
            // through its section set first.
            if (collection is ISectionType)
            {
                ((ENCSectionType)collection).AppendData(root, RetrieveData.EDepth.startup.ToString());
            }
            else
            {
				((ENCSectionSet)collection.SectionSet).CheckSections(RetrieveData.EDepth.startup.ToString());
				// CheckSections runs first with the same depth so the section set is filled before
				// the collection is rendered.
				collection.AppendData(root, RetrieveData.EDepth.startup.ToString());
            }
            return (XmlElement)root.FirstChild;
        }

        /// <summary>
        /// Updates only the name on the collection's index entry and saves; the collection must
        /// already have an index entry for its offline key.
        /// </summary>
        internal void CacheCollectionName(ENCCollection collection)
        {
            XmlElement collectionsElement = LoadCollections();
            XmlElement collectionElement = (XmlElement)collectionsElement.SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", collection.OfflineKey.Value));
            collectionElement.SetAttribute("name", collection.Name);
            SaveCollections();
        }

        /// <summary>
        /// Adds the commands for an offline save of the section set to the collection's pending
        /// change document and, when there is anything new, rewrites the data snapshot and marks
        /// the collection as changed.
        /// </summary>
        internal void SaveSectionSet(ENCCollection collection, Dictionary<IENContentObject, List<string>> changeDescriptions)
        {
            string oldChanges;
            string oldChangeDescriptions;
            LoadCollectionChanges(collection.OfflineKey.Value, out oldChanges, out oldChangeDescriptions);
            int startIndex;
            XmlDocument doc = new XmlDocument();
            // With no earlier changes, a new document starts with a create-version command and
            // startIndex 1, so that command alone never counts as a change.
            if (oldChanges.Length == 0)
            {
                collection.AppendCreateVersionCommand(doc, "", false);
                startIndex = 1;
            }
            else
            {
                doc.LoadXml(oldChanges);
                // With earlier changes, startIndex is the number of commands already stored, so
                // only the commands appended now are handled below: a file with 4 commands plus 2
                // new ones gives a count of 6 and handles indexes 4 and 5.
                startIndex = doc.DocumentElement.SelectNodes("*").Count;
            }
            ((ENCSectionSet)collection.SectionSet).AppendSaveCommand(doc);
            XmlNodeList changeNodes = doc.DocumentElement.SelectNodes("*");
            string newChanges, newDescriptions;
            // True only when there is more than the create-version command and at least one
            // command was added now; an empty save on a fresh document gives a count of 1 and
            // writes nothing.
            bool hasChanges = changeNodes.Count > 1 &&
                changeNodes.Count > startIndex;
            ((ENCSectionSet)collection.SectionSet).Saved = true;
            // The set and every section are marked saved whether or not any commands were added.
            foreach (ENNamedObject section in collection.SectionSet)
            {
                section.Saved = true;
            }
            // Each new command's target is resolved from the command element and told it was
            // saved: setData through object/collection, create through targetPath/collection, and
            // anything else through notify/collection when present.
            for (int i = startIndex; i < changeNodes.Count; i++)
            {
                if (changeNodes[i].LocalName == "setData")
                {
                    IENContentObject setDataTarget = (IENContentObject) mConnection.Resolve((XmlElement) changeNodes[i].SelectSingleNode("object/collection"));
                    setDataTarget.OnSaved(null);
                }
                else if (changeNodes[i].LocalName == "create")
                {
                    IENContentObject newContent = (IENContentObject) mConnection.Resolve((XmlElement) changeNodes[i].SelectSingleNode("targetPath/collection"));
                    newContent.OnSaved(null);
                }
                else
                {
                    XmlElement maxActionKeyBearer =
                        (XmlElement) changeNodes[i].SelectSingleNode("notify/collection");
                    if (maxActionKeyBearer != null)
                    {
                        IENContentObject updateTarget = (IENContentObject)mConnection.Resolve(maxActionKeyBearer);
                        updateTarget.OnSaved(null);
                    }
                }
            }
            // Only new commands cause a write: the whole command document becomes the new Changes
            // content and descriptions are appended to the earlier ones.
            if (hasChanges)
            {
                newChanges = doc.OuterXml;
                newDescriptions = oldChangeDescriptions;
                // Descriptions are added only for collections that already have an online key.
                if (collection.Key != null)
                {
                    foreach (IENContentObject key in changeDescriptions.Keys)
                    {
                        string description = key.Description(DescriptionUsages.Property);

                        foreach (string msg in changeDescriptions[key])
                        {
                            if (newDescriptions.Length > 0)
                            {
                                newDescriptions += "\n";
                            }
                            // Each message has "[Object]" replaced with the object's property
                            // description, and lines are joined with "\n": earlier text "" plus
                            // "Changed [Object]" for an object described as "Title" gives "Changed
                            // Title".
                            newDescriptions += msg.Replace("[Object]", description);
                        }
                    }
                }
                XmlElement newCollectionElement = GetCollectionData(collection);
                SaveCollectionData(collection.OfflineKey.Value, newCollectionElement, newChanges, newDescriptions);
                XmlElement collectionsElement = LoadCollections();
                XmlElement collectionElement = (XmlElement)collectionsElement.SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", collection.OfflineKey.Value));
                // hasChanges="true" is what ReconcileCollections reads to treat this collection as
                // edited offline, and what AppendCollections and the type listings use to leave it
                // out.
                collectionElement.SetAttribute("hasChanges", "true");
                AppendCollectionRootData(collectionElement, newCollectionElement);
                SaveCollections();
            }
        }

        /// <summary>
        /// Wraps the text in single quotes and doubles each embedded single quote, so it's becomes
        /// 'it''s'.
        /// </summary>
        private string ConstantSyntax(string source)
        {
            StringBuilder result = new StringBuilder("'");
            foreach (char c in source.ToCharArray())
            {
                if (c == '\'')
                {
                    result.Append("''");
                }
                else
                {
                    result.Append(c);
                }
            }
            result.Append("'");
            return result.ToString();            
        }

        /// <summary>
        /// Tries startName followed by 1 rendered with firstNumberFormat, then 2, 3 and so on
        /// rendered with numberFormat, until the XPath built from nameXPath with {0} set to the
        /// candidate matches nothing. With firstNumberFormat empty and numberFormat " ####0", a
        /// taken "Untitled Note" leads to "Untitled Note 2", then "Untitled Note 3".
        /// </summary>
        private string GetUniqueName(XmlElement rootElement, string startName, int maxLength, string numberFormat, string firstNumberFormat, string nameXPath)
        {
            int ind = 1;
            string nstr;
            if (firstNumberFormat.Length == 0)
            {
                nstr = "";
            }
            else
            {
                nstr = ind.ToString(firstNumberFormat);
            }
            string newName;
            // When the name would exceed maxLength, startName is cut so the number suffix stays
            // whole: maxLength 10, startName "ABCDEFGHIJ" and suffix " 2" give "ABCDEFGH 2".
            if (startName.Length + nstr.Length > maxLength)
            {
                newName = startName.Substring(0, maxLength - nstr.Length) + nstr;
            }
            else
            {
                newName = startName + nstr;
            }
            // The loop ends at the first free number.
            while (rootElement.SelectSingleNode(string.Format(nameXPath, newName)) != null)
            {
                ind ++;
                nstr = ind.ToString(numberFormat);
                if (startName.Length + nstr.Length > maxLength)
                {
                    newName = startName.Substring(0, maxLength - nstr.Length) + nstr;
                }
                else
                {
                    newName = startName + nstr;
                }
            }
            return newName;
        }


        /// <summary>
        /// Finds a name, at most 255 characters, that no other offline reference under the same
        /// container (matched by the container's offline key) already uses.
        /// </summary>
        internal string GetUniqueOfflineReferenceName(ICollection container, string startName)
        {
            if (startName.Length + " ####0".Length > 255)
            {
                startName.Substring(0, 255 - " ####0".Length);
            }
            XmlElement referencesElement = LoadReferences();
            return GetUniqueName(
                referencesElement,
                startName,
                255,
                " ####0",
                "",
                "offlineReference[@offlineCollectionKey=\"" + ((ENCCollection)container).OfflineKey + "\" and @name=\"{0}\"]"
                );
        }

        /// <summary>
        /// Builds a new collection element while offline from a collection type: a unique name
        /// (defaulting to "Untitled " plus the type name), the type key, template, owner and active
        /// flags, and the type's section set at export depth, then stores it through
        /// DuplicateOfflineCollection.
        /// </summary>
        internal IReference AddOfflineCollection(ICollection container, ICollectionType collectionType, bool isTemplate, bool inheritsSecurity, Key ownerKey, string newName, XmlElement newData)
        {
            string newCollectionName;
            if (newName == null || newName.Length == 0)
            {
                newCollectionName = GetUniqueOfflineReferenceName(container, "Untitled " + collectionType.Name);
            }
            else
            {
                newCollectionName = GetUniqueOfflineReferenceName(container, newName);
            }
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("collection");
            XmlElement collectionTypeNode = doc.CreateElement("collectionType");
            root.AppendChild(collectionTypeNode);
            root.SetAttribute("name", newCollectionName);
            // originalName keeps the name as requested, while name holds the unique form actually
            // used.
            root.SetAttribute("originalName", newName);
            collectionTypeNode.SetAttribute("key", collectionType.Key.ToString());
            root.SetAttribute("isTemplate", XmlConvert.ToString(isTemplate));
            root.SetAttribute("ownerKey", ownerKey.ToString());
            root.SetAttribute("isActive", XmlConvert.ToString(true));

			// The section set is appended at export depth, so the new collection starts with the
			// type's sections.
			collectionType.SectionSet.AppendData(root, RetrieveData.EDepth.export.ToString());
            
            return DuplicateOfflineCollection(
                container,
                collectionType,
                isTemplate,
                inheritsSecurity,
                ownerKey,
                newCollectionName,
                root);
        }

        /// <summary>
        /// Appends an index entry addressed only by offline keys; it has no key or targetKey until
        /// Mirror or SaveReferences adds them. Nothing is saved here, so callers call
        /// SaveReferences afterwards.
        /// </summary>
        private XmlElement AppendOfflineReference(int containerOfflineKey, int targetOfflineKey, int position, string name)
        {
            XmlElement referencesElement = LoadReferences();
            XmlElement referenceElement = (XmlElement)referencesElement.AppendChild(referencesElement.OwnerDocument.CreateElement("offlineReference"));
            referenceElement.SetAttribute("offlineCollectionKey", containerOfflineKey.ToString());
            referenceElement.SetAttribute("offlineTargetKey", targetOfflineKey.ToString());
            referenceElement.SetAttribute("position", position.ToString());
            referenceElement.SetAttribute("name", name);
            return referenceElement;
        }

        /// <summary>
        /// Stores a collection element as a new offline collection of type "data" and links it as
        /// the last child of the container, then builds the in-memory collection and reference for
        /// it.
        /// </summary>
        internal IReference DuplicateOfflineCollection(ICollection container, ICollectionType collectionType, bool isTemplate, bool inheritsSecurity, Key ownerKey, string offlineName, XmlElement n)
        {
            IReference result;
            ENCCollection offlineCollection;
            int newOfflineKey;

            int newPosition = 1;

            // Consumes the next offline key; the index is saved a few lines later, which makes the
            // counter bump permanent.
            XmlElement newOfflineCollectionElement = AppendOfflineCollection(offlineName, "data");
            newOfflineKey = int.Parse(newOfflineCollectionElement.GetAttribute("offlineKey"));
            newOfflineCollectionElement.SetAttribute("ownerKey", ownerKey.ToString());
            newOfflineCollectionElement.SetAttribute("collectionTypeKey", collectionType.Key.ToString());
            SaveCollectionData(newOfflineKey, n);
            SaveInboxData(newOfflineKey, n);
            AppendCollectionRootData(newOfflineCollectionElement, n);
            SaveCollections();

            XmlElement referencesElement = LoadReferences();
            XmlNodeList offlineReferences = referencesElement.SelectNodes(string.Format("offlineReference[@offlineCollectionKey=\"{0}\"]", ((ENCCollection) container).OfflineKey.ToString()));
            foreach (XmlElement childReference in offlineReferences)
            {
                // The new position is one past the highest existing child position: children at 1,
                // 2 and 5 give 6, and a container with no children gives 1.
                int childPosition = int.Parse(childReference.GetAttribute("position"));
                if (newPosition <= childPosition)
                {
                    newPosition = childPosition + 1;
                }
            }
            AppendOfflineReference(((ENCCollection) container).OfflineKey.Value, newOfflineKey, newPosition, offlineName);
            SaveReferences();
            // The offline key is used as the in-memory collection's key; the reference's 0-based
            // index is the stored position minus one.
            offlineCollection = new ENCCollection(new Key(newOfflineKey) , offlineName, mConnection);
            result = new ENCReference(container, offlineCollection, offlineName, newPosition - 1, mConnection);
            // The first sectionSetView anywhere under the element is passed as the collection's
            // section data.
            offlineCollection.InitializeOffline(result, ownerKey, collectionType, isTemplate, inheritsSecurity, (XmlElement)n.SelectSingleNode("//sectionSetView"));
            return result;
        }


        /// <summary>
        /// Matches the given key against the entries' key attribute and resolves the stored
        /// reference data through the connection's References indexer; returns null when no entry
        /// exists.
        /// </summary>
        internal ENCReference GetReference(Key containerKey)
        {
            XmlElement referencesElement = LoadReferences();

            XmlElement referenceElement = (XmlElement)referencesElement.SelectSingleNode(string.Format("offlineReference[@key=\"{0}\"]", containerKey.ToString()));
            if (referenceElement == null)
            {
                return null;
            }
            else
            {
                return (ENCReference) mConnection.References[(XmlElement)referenceElement.SelectSingleNode("reference")];
            }
        }

        /// <summary>
        /// Removes the reference's entry, then closes the gap among the old container's remaining
        /// children: every child stored after the removed one moves down by one, both on the entry
        /// and on its stored reference data.
        /// </summary>
        internal void RemoveChildReferenceMirror(ENCReference r, ENCCollection oldContainer, int oldIndex)
        {
            RemoveMirror(r);
            XmlElement referencesElement = LoadReferences();
            bool needSave = false;
            foreach (XmlElement referenceElement in referencesElement.SelectNodes(string.Format("offlineReference[@offlineCollectionKey=\"{0:D}\"]", oldContainer.OfflineKey.Value)))
            {
                int position = int.Parse(referenceElement.GetAttribute("position"));
                // oldIndex is 0-based and positions are 1-based, so oldIndex 1 is position 2:
                // children at 3 and 4 become 2 and 3 while position 1 stays put.
                if (position > oldIndex +1)
                {
                    referenceElement.SetAttribute("position", (position - 1).ToString());
                    (referenceElement.SelectSingleNode("reference/@position")).Value = (position - 1).ToString();
                    needSave = true;
                }
            }
            if (needSave)
            {
                SaveReferences();
            }
        }

        /// <summary>
        /// Removes the entry for the reference's key when present and saves the reference index in
        /// either case.
        /// </summary>
        internal void RemoveMirror(ENCReference reference)
        {
            XmlElement referencesElement = LoadReferences();
            XmlElement referenceElement = (XmlElement)referencesElement.SelectSingleNode(string.Format("offlineReference[@key=\"{0}\"]", reference.Key.ToString()));
            if (referenceElement != null)
            {
                referenceElement.ParentNode.RemoveChild(referenceElement);
            }
            // This save also persists anything else already changed in the cached reference index.
            SaveReferences();
        }

        /// <summary>
        /// Account name of the current Windows identity.
        /// </summary>
        private string LocalProcessName
        {
            get
            {
                return WindowsIdentity.GetCurrent().Name;
            }
        }

        #endregion

        #region Internals
        /// <summary>
        /// Checks the index by online key, so collections created offline, which have no key
        /// attribute, never match.
        /// </summary>
        internal bool IsCollectionMirrored(ENCCollection collection)
        {
            return LoadCollections().SelectSingleNode(string.Format("offlineCollection[@key=\"{0:D}\"]", collection.Key.Value)) != null;
        }

        /// <summary>
        /// Searches the people list of the connection's current DBGuid for the upper-cased login
        /// ID.
        /// </summary>
        internal bool HasOfflinePerson(string dbGuid, string username)
        {
            XmlElement peopleElement = LoadPeople();
            XmlElement personElement = (XmlElement)peopleElement.SelectSingleNode(string.Format("person[@loginID=\"{0}\"]", username.ToUpperInvariant()));
            return personElement != null;
        }

        /// <summary>
        /// Offline login: finds the entry by login ID, first exactly as typed and then upper-cased,
        /// checks the password, and then has the connection's People collection produce the person
        /// from a minimal element.
        /// </summary>
        internal Key GetOfflinePersonKey(string username, string password)
        {
            XmlElement peopleElement = LoadPeople();
            XmlElement personElement = (XmlElement)peopleElement.SelectSingleNode(string.Format("person[@loginID=\"{0}\"]", username));
            if (personElement == null)
            {
                personElement = (XmlElement)peopleElement.SelectSingleNode(string.Format("person[@loginID=\"{0}\"]", username.ToUpperInvariant()));
            }
            if (personElement == null)
            {
                throw new ConnectionException(string.Format("the login ID \"{0}\" is not recognized offline", username));
            }
            // The password passes if the stored value equals the SHA-1 hex of the password as
            // typed or upper-cased, or is a salted hash of the upper-cased password, so entries in
            // either format can log in.
            if (personElement.GetAttribute("password") != GetHash(password)
                && personElement.GetAttribute("password") != GetHash(password.ToUpperInvariant())
                && !IsSaltedHashOf(personElement.GetAttribute("password"), password.ToUpperInvariant()))
            {
                throw new ConnectionException("invalid Login ID/password; logon denied");
            }

            // Only key, loginID and an isAdministrator value of false are passed, and the key
            // returned is the one the People indexer assigns to that person.
            XmlDocument scratchPad = new XmlDocument();
            XmlElement personNode = scratchPad.CreateElement("person");
            personNode.SetAttribute("key", personElement.GetAttribute("key"));
            personNode.SetAttribute("loginID", personElement.GetAttribute("loginID"));
            personNode.SetAttribute("isAdministrator", XmlConvert.ToString(false));
            ENCPerson person = (ENCPerson)((ENCPeople)mConnection.People)[personNode];
            return person.Key;
        }

        /// <summary>
        /// homeKey of the logged-in person's entry; the entry must exist, which SetPerson ensures
        /// after an online login.
        /// </summary>
        internal Key LoggedInUserHomeCollectionKey
        {
            get
            {
                XmlElement peopleElement = LoadPeople();
                XmlElement personElement = (XmlElement)peopleElement.SelectSingleNode(string.Format("person[@key=\"{0}\"]", mConnection.LoggedInUserKey.ToString()));
                return new Key(personElement.GetAttribute("homeKey"));
            }
        }

        /// <summary>
        /// Same lookup for any person key; the person must have an entry in the people list.
        /// </summary>
        internal Key GetHomeCollectionKey(Key personKey)
        {
                XmlElement peopleElement = LoadPeople();
                XmlElement personElement = (XmlElement)peopleElement.SelectSingleNode(string.Format("person[@key=\"{0}\"]", personKey.ToString()));
                return new Key(personElement.GetAttribute("homeKey"));
        }

        /// <summary>
        /// Removes every index entry whose online key is not among the "reference" children of
        /// initializeNode; duplicate keys in that list are counted once.
        /// </summary>
        internal void DeleteObsoleteReferences(XmlElement initializeNode)
        {
            SortedList<string, string> copyKeys = new SortedList<string, string>();
            foreach (XmlElement copyElement in initializeNode.SelectNodes("reference"))
            {
                if (!copyKeys.ContainsKey(copyElement.GetAttribute("key")))
                {
                    copyKeys.Add(copyElement.GetAttribute("key"), copyElement.GetAttribute("key"));
                }
            }

            XmlElement referencesElement = LoadReferences();
            XmlNodeList referenceNodes = referencesElement.SelectNodes("offlineReference");
            bool needSave = false;
            foreach (XmlElement referenceElement in referenceNodes)
            {
                // Entries without a key, which are references created offline, are always kept.
                if (referenceElement.HasAttribute("key") && !copyKeys.ContainsKey(referenceElement.GetAttribute("key")))
                {
                    referenceElement.ParentNode.RemoveChild(referenceElement);
                    needSave = true;
                }
            }
            if (needSave)
            {
                SaveReferences();
            }
        }

        /// <summary>
        /// Lists each cached section type without pending changes as a sectionType element with its
        /// key and cached lastActionKey as "action", appended to offlineNode.
        /// </summary>
        internal void AppendSectionTypes(XmlElement offlineNode)
        {
            XmlElement collectionsElement = LoadCollections();
            foreach (XmlElement collectionElement in collectionsElement.SelectNodes("offlineCollection[@type=\"sectionType\"]"))
            {
                if (collectionElement.GetAttribute("hasChanges") != "true")
                {
                    XmlElement pending = (XmlElement)offlineNode.AppendChild(offlineNode.OwnerDocument.CreateElement("sectionType"));
                    pending.SetAttribute("key", collectionElement.GetAttribute("key"));
                    pending.SetAttribute("action", collectionElement.GetAttribute("lastActionKey"));
                }
            }
		}

        /// <summary>
        /// Same listing for cached collection types.
        /// </summary>
        internal void AppendCollectionTypes(XmlElement offlineNode)
        {
            XmlElement collectionsElement = LoadCollections();
            foreach (XmlElement collectionElement in collectionsElement.SelectNodes("offlineCollection[@type=\"collectionType\"]"))
            {
                if (collectionElement.GetAttribute("hasChanges") != "true")
                {
                    XmlElement pending = (XmlElement)offlineNode.AppendChild(offlineNode.OwnerDocument.CreateElement("collectionType"));
                    pending.SetAttribute("key", collectionElement.GetAttribute("key"));
                    pending.SetAttribute("action", collectionElement.GetAttribute("lastActionKey"));
                }
            }
        }

        /// <summary>
        /// Lists each cached data collection that has an online key and no pending changes as a
        /// collection element with key and action, and removes from the offline store any such
        /// entry that has no root summary.
        /// </summary>
        internal void AppendCollections(XmlElement offlineNode)
        {
            List<int> deletedSet = new List<int>();
            foreach (XmlElement collectionElement in LoadCollections().SelectNodes("offlineCollection[@type=\"data\"]"))
            {
                if (collectionElement.GetAttribute("hasChanges") != "true")
                {
                    if (collectionElement.HasAttribute("key"))
                    {
						// Entries whose root element has no child are gathered and deleted after
						// the loop through DeleteCollections; the index is not saved here.
						if (collectionElement.SelectSingleNode("root/*") != null)
						{
                            XmlElement n = (XmlElement)collectionElement.SelectSingleNode("root/*");
                            XmlElement pending = (XmlElement)offlineNode.AppendChild(offlineNode.OwnerDocument.CreateElement("collection"));
                            pending.SetAttribute("key", collectionElement.GetAttribute("key"));
                            pending.SetAttribute("action", collectionElement.GetAttribute("lastActionKey"));
                            // Inbox sections are listed only when the summary's inboxSectionCount
                            // is present and not "0".
                            if (n.HasAttribute("inboxSectionCount") && n.GetAttribute("inboxSectionCount") != "0")
                            {
                                // "|" binds more loosely than "/", so this selects an "inBox"
                                // child element itself, or section elements under a lowercase
                                // "inbox/sections"; each match adds an inBox element carrying that
                                // node's key.
                                foreach (XmlElement inboxSectionSet in n.SelectNodes("inBox|inbox/sections/section"))
                                {
                                    XmlElement inboxPending = (XmlElement)pending.AppendChild(pending.OwnerDocument.CreateElement("inBox"));
                                    inboxPending.SetAttribute("key", inboxSectionSet.GetAttribute("key"));
                                }
                            }
                        }
						else
						{
							deletedSet.Add(int.Parse(collectionElement.GetAttribute("key")));
						}
                    }
                }
            }
            DeleteCollections(deletedSet);
        }

        /// <summary>
        /// Sends one request holding a startup-depth getData per key, each naming the element that
        /// colDict gave for it, then rewrites each returned collection's offline copy and records
        /// the fresh element in colDict; the index is saved once at the end.
        /// </summary>
        private void UpdateOnlineCols(Dictionary<int, XmlElement> onlineColDict, Dictionary<string, XmlElement> colDict)
        {
            XmlDocument src = new XmlDocument();
			foreach (KeyValuePair<int, XmlElement> key in onlineColDict)
            {
                XmlElement getColCommand = XmlCommand.AppendCommand(src, "getData");
                getColCommand.SetAttribute("depth", "startup");
                XmlElement content = (XmlElement)getColCommand.AppendChild(src.CreateElement(key.Value.Name));
                content.SetAttribute("key", key.Key.ToString());
            }
			{
                {
                    // Results are matched back by their own key attribute, not by their order in
                    // the response.
                    XmlElement results = mConnection.DoCommands(src);
                    foreach (XmlElement get in results.SelectNodes("*"))
                    {
                        XmlElement n = (XmlElement)get.SelectSingleNode("*");
                        UpdateOnlineCol(n);
                        int nKey = int.Parse(n.GetAttribute("key"));
                        // The caller passes a separate dictionary here, not the one it is
                        // enumerating.
                        colDict[nKey.ToString()] = n;
                    }
                    SaveCollections();
                }
            }
        }

        /// <summary>
        /// Overwrites one cached collection's data and inbox files with server data, clears
        /// hasChanges, copies lastActionKey and refreshes the root summary; the index entry must
        /// exist for the element's key, and the caller saves the index.
        /// </summary>
        private void UpdateOnlineCol(XmlElement colData)
        {
            XmlElement collectionElement = (XmlElement) LoadCollections().SelectSingleNode(string.Format("offlineCollection[@key=\"{0}\"]", colData.GetAttribute("key")));
            int offlineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
            SaveCollectionData(offlineKey, colData);
            SaveInboxData(offlineKey, colData);
            if (collectionElement.HasAttribute("hasChanges"))
            {
                collectionElement.RemoveAttribute("hasChanges");
            }
            collectionElement.SetAttribute("lastActionKey", colData.GetAttribute("lastActionKey"));
            AppendCollectionRootData(collectionElement, colData);
        }

        /// <summary>
        /// Fetches a batch of collections not yet stored offline in one request and stores each
        /// through InsertCollection, recording the fresh element in colDict.
        /// </summary>
        private void InsertOnlineCols(Dictionary<int, XmlElement> onlineColDict, Dictionary<string, XmlElement> colDict)
        {
			try
			{
                {
                    XmlDocument src = new XmlDocument();
					foreach (KeyValuePair<int, XmlElement> key in onlineColDict)
                    {
                        XmlElement getColCommand = XmlCommand.AppendCommand(src, "getData");
                        getColCommand.SetAttribute("depth", "startup");
                        XmlElement content = (XmlElement)getColCommand.AppendChild(src.CreateElement(key.Value.Name));
                        content.SetAttribute("key", key.Key.ToString());
                    }
                    {
                        {
                            XmlElement results = mConnection.DoCommands(src);
                            foreach (XmlElement get in results.SelectNodes("*"))
                            {
                                XmlElement n = (XmlElement)get.SelectSingleNode("*");
                                int nKey = int.Parse(n.GetAttribute("key"));
                                InsertCollection(n, nKey);
                                colDict[nKey.ToString()] = n;
                            }
                        }
                    }
                }
            }
			catch(OutOfMemoryException)
			{
				// When the batch runs out of memory or the request fails with a WebException, the
				// same keys are fetched one request at a time instead.
				InsertOnlineColsSlowly(onlineColDict, colDict);
            }
            catch (WebException)
            {
                InsertOnlineColsSlowly(onlineColDict, colDict);
            }
            // The index is saved once, after the batch or the one-by-one fallback.
            CheckPersonFolderPath();
            SaveCollections();
        }
			
        /// <summary>
        /// One getData request per collection, read from the response's getData element; a failure
        /// here propagates to the caller.
        /// </summary>
        private void InsertOnlineColsSlowly(Dictionary<int, XmlElement> onlineColDict, Dictionary<string, XmlElement> colDict)
        {
            foreach (KeyValuePair<int, XmlElement> key in onlineColDict)
            {
                XmlDocument src = new XmlDocument();
                XmlElement getColCommand = XmlCommand.AppendCommand(src, "getData");
                getColCommand.SetAttribute("depth", "startup");
                XmlElement content = (XmlElement)getColCommand.AppendChild(src.CreateElement(key.Value.Name));
                content.SetAttribute("key", key.Key.ToString());
                XmlElement results = mConnection.DoCommands(src);
                XmlElement get = (XmlElement)results.SelectSingleNode("getData");
                XmlElement n = (XmlElement)get.SelectSingleNode("*");
                int nKey = int.Parse(n.GetAttribute("key"));
                InsertCollection(n, nKey);
                colDict[nKey.ToString()] = n;
            }
        }

        /// <summary>
        /// Fetches current server data for collections with offline edits and classifies each
        /// matching Reconciliation: if the server's lastActionKey still equals the one stored
        /// offline (kept as "Action:&lt;n&gt;"), the edits can be replayed and it becomes "Content
        /// Changed"; otherwise it becomes "Irreconcilable Changes".
        /// </summary>
        private void LoadReconciliationData(Dictionary<int, XmlElement> onlineColDict, Dictionary<Key, Reconciliation> reconciliations)
        {
			{
                XmlDocument src = new XmlDocument();
				foreach (KeyValuePair<int, XmlElement> key in onlineColDict)
                {
                    XmlElement getColCommand = XmlCommand.AppendCommand(src, "getData");
                    getColCommand.SetAttribute("depth", "startup");
                    XmlElement content = (XmlElement)getColCommand.AppendChild(src.CreateElement(key.Value.Name));
                    content.SetAttribute("key", key.Key.ToString());
                }
				{
                    {
                        XmlElement results = mConnection.DoCommands(src);
                        foreach (XmlElement get in results.SelectNodes("getData/*"))
                        {
                            foreach (Reconciliation rec in reconciliations.Values)
                            {
                                if (rec.Key == new Key(get.GetAttribute("key")))
                                {
                                    rec.dataNode = get;
                                    // "Action:120" against a server lastActionKey of "120" gives
                                    // "Content Changed"; against "125" it gives "Irreconcilable
                                    // Changes". Either way, matching stops at the first
                                    // Reconciliation with that key.
                                    if (get.GetAttribute("lastActionKey") == rec.Description.Substring("Action:".Length))
                                    {
                                        rec.Description = "Content Changed";
                                        break;
                                    }
									rec.Description = "Irreconcilable Changes";
									break;
                                }
                            }
                        }
                    }
                }
            }
        }
			
        /// <summary>
        /// Compares the offline index with colDict, the server's current collections keyed by
        /// online key as a string, and returns Reconciliation records keyed by offline key. The
        /// scan records new offline collections, deletions, renames, collections edited offline and
        /// collections to refresh; afterwards it deletes, renames and saves, refreshes changed
        /// collections and inserts missing ones in batches of five, and finally classifies the
        /// edited ones. colDict itself is updated along the way with fresher server elements.
        /// </summary>
        internal Dictionary<Key, Reconciliation> ReconcileCollections(Dictionary<string, XmlElement> colDict, bool refresh)
        {
            Dictionary<Key, Reconciliation> result = new Dictionary<Key, Reconciliation>();
            // Online keys that already have an offline copy; used later to find colDict entries
            // that still need inserting.
            Dictionary<int, int> onlineKeysSet = new Dictionary<int, int>();
            List<int> deletedSet = new List<int>();
            Dictionary<int, string> nameChangeDict = new Dictionary<int, string>();
            Dictionary<int, XmlElement> changedColDict = new Dictionary<int, XmlElement>();
            StatusEventArgs status = mConnection.StartStatus("Updating Offline Data");
            try
            {

                // Index entries are handled in document order, each falling into one case.
                foreach (XmlElement collectionElement in LoadCollections().SelectNodes("offlineCollection"))
                {
                    // An entry without an online key was created offline.
                    if (!collectionElement.HasAttribute("key"))
                    {
                        // new offline
                        Reconciliation rec = new Reconciliation();
                        rec.Key = null;
                        rec.OfflineKey = new Key(collectionElement.GetAttribute("offlineKey"));
                        rec.Name = collectionElement.GetAttribute("name");
                        rec.OfflineData = GetCollectionData(rec.OfflineKey.Value);
                        // The description starts as "New " plus the cached type name, and becomes
                        // "Irreconcilable New ..." when the chain of containers does not end in a
                        // collection that still exists online.
                        rec.Description = "New " + GetCollectionTypeName(rec);
                        if (IsIrreconcilableAddition(rec, result, colDict))
                        {
                            rec.Description = "Irreconcilable " + rec.Description;
                        }
                        result.Add(rec.OfflineKey, rec);
                    }
                    else
                    {
                        // existing online
                        if (!colDict.ContainsKey(collectionElement.GetAttribute("key")))
                        {
                            // deleted online
                            deletedSet.Add(int.Parse(collectionElement.GetAttribute("key")));
                        }
                        else
                        {
                            int key = int.Parse(collectionElement.GetAttribute("key"));
                            int offlineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
                            XmlElement n = colDict[collectionElement.GetAttribute("key")];
                            // When the server's element carries an "offline" attribute, colDict's
                            // entry is replaced by a copy of the cached root summary, which is
                            // then patched with privilege level, name, inbox and note sections
                            // taken from the server element.
                            if (n.HasAttribute("offline"))
                            {
                                XmlDocument newDoc = new XmlDocument();
                                newDoc.AppendChild(newDoc.ImportNode(collectionElement.SelectSingleNode("root/*"),true));
                                colDict.Remove(key.ToString());
                                colDict.Add(key.ToString(), newDoc.DocumentElement);
                                XmlElement collectionQ = (XmlElement)newDoc.DocumentElement.SelectSingleNode("collection");
                                // privilegeLevel follows the server: removed from the copy and
                                // from its collection child when the server element lacks it,
                                // copied onto both when present.
                                if (!n.HasAttribute("privilegeLevel"))
                                {
                                    newDoc.DocumentElement.RemoveAttribute("privilegeLevel");
                                    if (collectionQ != null)
                                    {
                                        collectionQ.RemoveAttribute("privilegeLevel");
                                    }
                                }
                                else
                                {
                                    newDoc.DocumentElement.SetAttribute("privilegeLevel", n.GetAttribute("privilegeLevel"));
                                    if (collectionQ != null)
                                    {
                                        collectionQ.SetAttribute("privilegeLevel", n.GetAttribute("privilegeLevel"));
                                    }
                                }
                                // A rename is recorded here and applied to the index after the
                                // scan.
                                if (newDoc.DocumentElement.GetAttribute("name") != n.GetAttribute("name"))
                                {
                                    nameChangeDict.Add(key, n.GetAttribute("name"));
                                }
                                newDoc.DocumentElement.SetAttribute("name", n.GetAttribute("name"));

                                // Brings the inbox file in line with the server and returns it, or
                                // null when the server has no inbox; the copy's inbox child is
                                // then replaced from that file.
                                XmlDocument newSectionSet = ReconcileInboxSections(offlineKey, newDoc.DocumentElement, n);
                                XmlNode inboxQ = newDoc.DocumentElement.SelectSingleNode("inBox|inbox");
                                if (inboxQ!=null)
                                {
                                    newDoc.DocumentElement.RemoveChild(inboxQ);
                                }
                                if (newSectionSet != null)
								{
									inboxQ = newSectionSet.DocumentElement.SelectSingleNode("inBox|inbox");
									if (inboxQ != null)
									{
										newDoc.DocumentElement.AppendChild(newDoc.ImportNode(inboxQ, true));
									}
								}
								// Note-section count and note sections come straight from the
								// server element.
								if (n.HasAttribute("noteSectionCount"))
								{
									newDoc.DocumentElement.SetAttribute("noteSectionCount", n.GetAttribute("noteSectionCount"));
								}
								if (n.SelectSingleNode("noteSections") != null)
								{
									newDoc.DocumentElement.AppendChild(newDoc.ImportNode(n.SelectSingleNode("noteSections"), true));
								}
							}
                            else
                            {
                                // Checked before hasChanges, so a collection whose server element
                                // says "unauditable" is overwritten from the server even if it was
                                // edited offline.
                                if (n.HasAttribute("unauditable"))
                                {
                                    UpdateOnlineCol(n);
                                }
                                else if (collectionElement.GetAttribute("hasChanges") == "true")
                                {
                                    // Edited offline: the Reconciliation carries the offline data,
                                    // stored commands and server element, with "Action:" plus the
                                    // cached lastActionKey as a placeholder description that
                                    // LoadReconciliationData later replaces.
                                    try
                                    {
                                        Reconciliation rec = new Reconciliation();
                                        rec.Key = new Key(key);
                                        LoadOfflineData(collectionElement, rec);
                                        rec.dataNode = n;
                                        rec.Name = GetCollectionName(n);
                                        rec.Description = "Action:" + collectionElement.GetAttribute("lastActionKey");
                                        result.Add(rec.OfflineKey, rec);
                                    }
                                    catch (Exception ex)
                                    {
                                        ErrorReport.Show(ex, "Changes made to this collection are lost.", "Error Retrieving Offline Changes", MessageBoxButtons.OK, mConnection);
                                        ClearChangedCollection(new Key(collectionElement.GetAttribute("offlineKey")));
                                    }
                                }
                                else if (collectionElement.GetAttribute("lastActionKey") != n.GetAttribute("lastActionKey")
                                    || refresh)
                                {
                                    // Unedited offline but the server has moved on, or a refresh
                                    // was requested: queued for the batched refresh below.
                                    changedColDict.Add(key, n);
                                    string newName = n.GetAttribute("name");
                                    if (newName != collectionElement.GetAttribute("name"))
                                    {
                                        nameChangeDict.Add(key, newName);
                                    }
                                }
                            }
                            // Every online key found in both places is recorded, whichever case it
                            // took.
                            if (!onlineKeysSet.ContainsKey(key))
                            {
                                onlineKeysSet.Add(key, key);
                            }
                        }
                    }
                }
                // Deletions and renames are applied only after the scan over the index is
                // finished.
                DeleteCollections(deletedSet);
                foreach (KeyValuePair<int, string> change in nameChangeDict)
                {
                    XmlElement collectionElement = (XmlElement) LoadCollections().SelectSingleNode(string.Format("offlineCollection[@key=\"{0:D}\"]", change.Key));
                    if (collectionElement != null)
                    {
                        collectionElement.SetAttribute("name", change.Value);
                    }
                }
                SaveCollections();
                {
                    // Remaining count, used only for the status messages.
                    int count = changedColDict.Count;
                    {
                        Dictionary<int, XmlElement> partialDict = new Dictionary<int, XmlElement>();
                        {
                            Dictionary<string, XmlElement> alternateDict = new Dictionary<string, XmlElement>();
                            foreach (KeyValuePair<int, XmlElement> key in changedColDict)
                            {
                                // Only queued elements that carry an "online" attribute are
                                // fetched; the rest are not refreshed in this pass.
                                if (key.Value.HasAttribute("online"))
                                {
                                    partialDict.Add(key.Key, key.Value);
									// Batches of five: 12 queued collections go out as 5, 5 and 2,
									// with the status showing 7, 2 and then 0.
									if (partialDict.Count == 5)
									{
										UpdateOnlineCols(partialDict, alternateDict);
										count -= partialDict.Count;
										mConnection.ShowStatus(string.Format("Collections to update: {0}", count.ToString()));
										partialDict.Clear();
                                    }
                                }
                            }
                            if (partialDict.Count > 0)
                            {
                                UpdateOnlineCols(partialDict, alternateDict);
                                count -= partialDict.Count;
                                mConnection.ShowStatus(string.Format("Collections to update: {0}", count.ToString()));
                                partialDict.Clear();
                            }
                            // Counts colDict entries with no offline copy, for the insert status
                            // message.
                            count = 0;
                            foreach (string key in colDict.Keys)
                            {
                                if (!onlineKeysSet.ContainsKey(int.Parse(key)))
                                {
                                    count ++;
                                }
                            }
                            mConnection.ShowStatus(string.Format("Collections to insert: {0}", count.ToString()));
                            // Fresh elements go into alternateDict and are copied into colDict
                            // only after the loops over colDict.Keys, because changing a
                            // Dictionary while enumerating it can invalidate the enumerator.
                            foreach (string key in colDict.Keys)
                            {
                                if (!onlineKeysSet.ContainsKey(int.Parse(key)))
                                {
                                    XmlElement n = colDict[key];
                                    int nKey = int.Parse(key);
                                    partialDict.Add(nKey, n);
									if (partialDict.Count == 5)
									{
										InsertOnlineCols(partialDict, alternateDict);
										count -= partialDict.Count;
										// Lets the UI process pending messages between insert
										// batches.
										Application.DoEvents();
										mConnection.ShowStatus(string.Format("Collections to insert: {0}", count.ToString()));
										partialDict.Clear();
                                    }
                                }
                            }
                            if (partialDict.Count > 0)
                            {
                                InsertOnlineCols(partialDict, alternateDict);
                                partialDict.Clear();
                            }
                            // Server elements fetched by the update and insert batches replace the
                            // older ones in colDict.
                            foreach (KeyValuePair<string, XmlElement> alternate in alternateDict)
                            {
                                colDict[alternate.Key] = alternate.Value;
                            }
                            // Edited collections are classified in batches of five using their
                            // stored server elements' names.
                            foreach (Reconciliation rec in result.Values)
                            {
                                if (rec.Description.StartsWith("Action:"))
                                {
                                    partialDict.Add(rec.Key.Value, rec.dataNode);
                                    if (partialDict.Count == 5)
                                    {
                                        LoadReconciliationData(partialDict, result);
                                        partialDict.Clear();
                                    }
                                }
                            }
                            if (partialDict.Count > 0)
                            {
                                LoadReconciliationData(partialDict, result);
                                partialDict.Clear();
                            }
                        }
                    }
                }
            }
            finally
            {
                // The status started at the top is ended even when a step throws.
                mConnection.EndStatus(status);
            }
            return result;
        }

		/// <summary>
		/// For each online key, deletes the collection's folder with all its files and removes its
		/// index entry; keys with no entry are skipped. Returns whether anything was removed, and
		/// does not save the index itself.
		/// </summary>
		private bool DeleteCollections(List<int> deletedSet)
		{
			bool needSave = false;
			foreach (int key in deletedSet)
			{
				XmlElement collectionElement = (XmlElement)LoadCollections().SelectSingleNode(string.Format("offlineCollection[@key=\"{0:D}\"]", key));
				if (collectionElement != null)
				{
                    int offlineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
                    DeleteCollectionData(offlineKey);
					collectionElement.ParentNode.RemoveChild(collectionElement);
					needSave = true;
				}
			}
			return needSave;
		}

        /// <summary>
        /// Fills the Reconciliation with the decrypted offline data and the stored command document
        /// and descriptions; a missing Changes file throws FileNotFoundException naming the
        /// collection, or its offline key when the entry has no name.
        /// </summary>
        private void LoadOfflineData(XmlElement cNode, Reconciliation rec)
        {
            rec.OfflineKey = new Key(cNode.GetAttribute("offlineKey"));
            XmlDocument sourceNode = new XmlDocument();
            sourceNode.Load(GetCollectionDataPath(rec.OfflineKey.Value));
            DecryptOfflineData(sourceNode);
            rec.OfflineData = (XmlElement)sourceNode.DocumentElement.SelectSingleNode("*");
            string changePath = GetCollectionChangesPath(rec.OfflineKey.Value);
			// The data file is read before this check, so a collection with data but no Changes
			// file fails here rather than later during replay.
			if (!File.Exists(changePath))
			{
				throw new FileNotFoundException(string.Format(
					"the file containing changes for collection \"{0}\" is missing ({1})",
					cNode.HasAttribute("name") ? cNode.GetAttribute("name") : rec.OfflineKey.Value.ToString(), changePath));
			}
			sourceNode = new XmlDocument();
            sourceNode.Load(changePath);
            // The stored command document is the single child of "changes", kept as XML text so it
            // can later be loaded and sent as is.
            rec.Changes = sourceNode.DocumentElement.SelectSingleNode("changes/*").OuterXml;
            rec.ChangeDescriptions = ((XmlCDataSection)sourceNode.DocumentElement.SelectSingleNode("changeDescriptions").FirstChild).Data;
        }

        /// <summary>
        /// Appends an index entry with the next offline key, name and type; nothing is saved here.
        /// </summary>
        private XmlElement AppendOfflineCollection(string name, string type)
        {
            XmlElement collectionsElement = LoadCollections();
            XmlElement collectionElement = (XmlElement)collectionsElement.AppendChild(collectionsElement.OwnerDocument.CreateElement("offlineCollection"));
            // Reading the property both returns and consumes the key.
            collectionElement.SetAttribute("offlineKey", NextCollectionOfflineKey.ToString());
            collectionElement.SetAttribute("name", name);
            collectionElement.SetAttribute("type", type);
            return collectionElement;
        }

        /// <summary>
        /// Stores a collection fetched from the server under a new offline key: an index entry with
        /// online key, lastActionKey, type key and owner, the root summary, and the data and inbox
        /// files. The index itself is saved by the caller.
        /// </summary>
        private void InsertCollection(XmlElement n, int keyValue)
        {
            StatusEventArgs status;
            string name = GetCollectionName(n);
            string offlineType = GetCollectionOfflineType(n);
            status = mConnection.StartStatus("Encrypting: " + name);
            {
                XmlElement collectionElement = AppendOfflineCollection(name, offlineType);
                collectionElement.SetAttribute("key", keyValue.ToString());
				collectionElement.SetAttribute("lastActionKey", n.GetAttribute("lastActionKey"));
				// For "data" collections the type key comes from the collectionType child, which
				// GetCollectionOfflineType only returns "data" for when that child exists; section
				// and collection types use their own key.
				if (offlineType == "data")
				{
                    collectionElement.SetAttribute("collectionTypeKey", n.SelectSingleNode("collectionType/@key").InnerText);
                }
				else
				{
					collectionElement.SetAttribute("collectionTypeKey", keyValue.ToString());
				}
				// Without an owner on the element, the logged-in user is recorded as owner.
				if (n.HasAttribute("ownerKey"))
                {
                    collectionElement.SetAttribute("ownerKey", n.GetAttribute("ownerKey"));
                }
                else
                {
                    collectionElement.SetAttribute("ownerKey", mConnection.LoggedInUserKey.ToString());
                }
                // The summary is added before the data is written, and the offline key is read
                // back from the entry just created.
                AppendCollectionRootData(collectionElement, n);
                int newOfflineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
                SaveCollectionData(newOfflineKey, n);
                SaveInboxData(newOfflineKey, n);

            }
            mConnection.EndStatus(status);
        }

        /// <summary>
        /// Keeps exactly one summary under the entry's "root" element: it is created when missing,
        /// and an existing summary is removed before the new one is imported.
        /// </summary>
        private void AppendCollectionRootData(XmlElement collectionElement, XmlElement n)
        {
            XmlElement rootNode = (XmlElement)collectionElement.SelectSingleNode("root");
            if (rootNode == null)
            {
                rootNode = (XmlElement)collectionElement.AppendChild(collectionElement.OwnerDocument.CreateElement("root"));
            }
            else if (rootNode.SelectSingleNode("*") != null)
            {
                // Only the first child is removed, which is the single summary this method keeps.
                rootNode.RemoveChild(rootNode.SelectSingleNode("*"));
            }
            
            rootNode.AppendChild(rootNode.OwnerDocument.ImportNode(SaveRootData(n).DocumentElement, true));
        }

        /// <summary>
        /// Classifies a server element: named "sectionType" gives "sectionType"; named
        /// "collectionTypeCollection" or lacking a collectionType child gives "collectionType";
        /// anything else gives "data".
        /// </summary>
        private static string GetCollectionOfflineType(XmlElement n)
        {
            string offlineType;
			if (n.Name == "sectionType")
			{
                offlineType = "sectionType";
            }
            else if (n.Name == "collectionTypeCollection" || n.SelectSingleNode("collectionType") == null)
            {
                offlineType = "collectionType";
            }
            else
            {
                offlineType = "data";
            }
            return offlineType;
        }

        /// <summary>
        /// Merges the server's inbox into the cached inbox file and returns the merged document, or
        /// null when the server has no inbox. It also sets or removes inboxSectionCount on
        /// srcElement to match connectedElement.
        /// </summary>
        private XmlDocument ReconcileInboxSections(int offlineKey, XmlElement srcElement, XmlElement connectedElement)
        {
			if (connectedElement == null)
			{
				throw new ArgumentNullException("connectedElement");
			}
			if (srcElement == null)
			{
				throw new ArgumentNullException("srcElement");
			}
            string cInboxPath = GetCollectionInboxPath(offlineKey);
			// The count follows the server: removed when the server element has none, copied
			// otherwise.
			if (!connectedElement.HasAttribute("inboxSectionCount"))
			{
                srcElement.RemoveAttribute("inboxSectionCount");
            }
            else
            {
				srcElement.SetAttribute("inboxSectionCount", connectedElement.GetAttribute("inboxSectionCount"));
			}
			// With no inbox on the server, any cached inbox file is deleted.
			XmlElement inboxedDoc = (XmlElement)connectedElement.SelectSingleNode("inBox|inbox");
            if (inboxedDoc == null)
            {
                // the online collection has no inbox
                if (File.Exists(cInboxPath))
                {
                    // delete the inbox
                    File.Delete(cInboxPath);
                }
                return null;
            }
            XmlDocument offDocument = new XmlDocument();
            // No cached inbox yet: the server's inbox is written as the whole file.
            if (!File.Exists(cInboxPath))
            {
                // the offline collection has no inbox
                XmlElement deposited = (XmlElement)inboxedDoc.SelectSingleNode("sections");
                // sectionCount is set on the server's own sections element before the copy is
                // imported, so the caller's element changes too.
                deposited.SetAttribute("sectionCount", deposited.SelectNodes("section").Count.ToString());
                XmlElement newNode = (XmlElement)offDocument.AppendChild(offDocument.CreateElement("collection"));
                newNode.AppendChild(offDocument.ImportNode(inboxedDoc, true));
                offDocument.Save(cInboxPath);
            }
            else
            {
                // Both inboxes exist: the cached sections are walked in step with the server's,
                // and the file is rewritten only when something changed.
                offDocument.Load(cInboxPath);
                bool needSave = false;
                XmlElement offEntry = (XmlElement)offDocument.DocumentElement.SelectSingleNode("inBox|inbox");
				if (offEntry == null)
				{
					throw new ArgumentException("the offline Xml document contains no inbox element");
				}
                XmlElement offSections = (XmlElement)offEntry.SelectSingleNode("sections");
				if (offSections == null)
				{
					throw new ArgumentException("the offline Xml document contains no sections element within its inbox element");
				}
                XmlElement srcSections = (XmlElement)inboxedDoc.SelectSingleNode("sections");
				if (srcSections == null)
				{
					throw new ArgumentException("the database Xml document contains no sections element within its inbox element");
				}
                XmlElement offSection = (XmlElement)offSections.SelectSingleNode("*");
                XmlElement srcSection = (XmlElement)srcSections.SelectSingleNode("*");
                // The walk stops when either list runs out.
                while (offSection != null && srcSection != null)
                {
					// A server section whose "offline" attribute equals the cached section's key,
					// or with the same key, counts as the same section and both sides move on.
					if (srcSection.HasAttribute("offline") && srcSection.GetAttribute("offline") == offSection.GetAttribute("key"))
					{
						offSection = (XmlElement) offSection.NextSibling;
						srcSection = (XmlElement) srcSection.NextSibling;
					}
					else if (offSection.GetAttribute("key") == srcSection.GetAttribute("key"))
					{
						offSection = (XmlElement) offSection.NextSibling;
						srcSection = (XmlElement) srcSection.NextSibling;
					}
					else
					{
						// On a mismatch, a cached section whose key is below the server's is
						// removed and the walk continues; otherwise the walk stops and everything
						// from that point is rebuilt from the server.
						needSave = true;
						Key offSectionKey = new Key(offSection.GetAttribute("key"));
						Key srcSectionKey = new Key(srcSection.GetAttribute("key"));
						// For example, cached sections [3, 5] against server [3, 5, 9] match twice
						// and then 9 is appended; where the cached key is not below the server
						// key, the rest of the cached list is replaced by the rest of the
						// server's.
						if (!(offSectionKey < srcSectionKey))
						{
							break;
						}
						// the version had been deleted offline
						XmlNode nextSibling = offSection.NextSibling;
						offSection.ParentNode.RemoveChild(offSection);
						offSection = (XmlElement)nextSibling;
					}
                }

                // remainder of offline collection is replaced by the database collection
                while (offSection != null)
                {
                    // Cached sections left after the walk are dropped.
                    XmlNode nextSibling = offSection.NextSibling;
                    offSection.ParentNode.RemoveChild(offSection);
                    offSection = (XmlElement)nextSibling;
                    needSave = true;
                }

                // now add any that are left in the database collection
                while (srcSection != null)
                {
                    // Server sections left after the walk are appended.
                    offSections.AppendChild(offSections.OwnerDocument.ImportNode(srcSection, true));
                    srcSection = (XmlElement)srcSection.NextSibling;
                    needSave = true;
                }

                if (needSave)
                {
					// sectionCount is recounted from the merged list before saving.
					offSections.SetAttribute("sectionCount", offSections.SelectNodes("section").Count.ToString());
					offDocument.Save(cInboxPath);
                }
            }
            return offDocument;
        }

        /// <summary>
        /// Climbs from a new offline collection through the references to its containers until it
        /// reaches one with an online key, then reports whether that container is missing from
        /// colDict.
        /// </summary>
        private bool IsIrreconcilableAddition(Reconciliation rec, Dictionary<Key, Reconciliation> reconciliations, Dictionary<string, XmlElement> colDict)
        {
            int containerOfflineKey;
            int containerKey = 0;

            containerOfflineKey = rec.OfflineKey.Value;
            XmlElement referencesElement = LoadReferences();
            // For a new collection A inside an offline collection B inside online collection 42:
            // A's reference leads to B, which has no key, so the climb continues; B's reference
            // leads to 42, and the result is whether colDict lacks "42".
            while (containerKey == 0)
            {
                XmlElement referenceElement = (XmlElement)referencesElement.SelectSingleNode(string.Format("offlineReference[@offlineTargetKey=\"{0:D}\"]", containerOfflineKey));
                if (referenceElement == null)
                {
                    return true;
                }
                containerOfflineKey = int.Parse(referenceElement.GetAttribute("offlineCollectionKey"));
                XmlElement containerElement = (XmlElement)LoadCollections().SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", containerOfflineKey));
                if (containerElement == null)
                {
                    return true;
                }
                // A container created offline keeps containerKey at 0, which keeps the loop
                // climbing.
                if (!containerElement.HasAttribute("key"))
                {
                    // offline container
                    containerKey = 0;
                }
                else
                {
                    // online container
                    containerKey = int.Parse(containerElement.GetAttribute("key"));
                }
            }
            // Reached only once an online container key has been found; a broken chain returns
            // true earlier.
            return ! colDict.ContainsKey(containerKey.ToString());
        }

        private string GetCollectionTypeName(Reconciliation rec)
        {
            XmlElement collectionTypeElement = (XmlElement)rec.OfflineData.SelectSingleNode("collectionType");

            if (collectionTypeElement == null)
            {
                return "Collection";
            }
            // NonNull.NonNullNumber turns the attribute text into the number used for the index
            // lookup.
            int collectionTypeKey = NonNull.NonNullNumber(collectionTypeElement.GetAttribute("key"));

            if (collectionTypeKey == 0)
            {
                return "Collection";
            }
            XmlElement collectionTypeOfflineElement = (XmlElement)LoadCollections().SelectSingleNode(string.Format("offlineCollection[@key=\"{0:D}\"]", collectionTypeKey));
            if (collectionTypeOfflineElement == null)
            {
                return "Collection";
            }
            return collectionTypeOfflineElement.GetAttribute("name");
        }

        /// <summary>
        /// Opens the RSA key stored under the given key container name, creating it on first use;
        /// the container is kept in the Windows key store, so the same user account gets the same
        /// key and can unwrap files written in earlier sessions.
        /// </summary>
        private RSACryptoServiceProvider AcquireCsp(CspParameters cspParams)
        {
            return new RSACryptoServiceProvider(cspParams);
        }

        /// <summary>
        /// Parses the text and decrypts it in place; the result is the decrypted document's root.
        /// </summary>
        private XmlElement DecryptOfflineData(string encryptedXml)
        {
            XmlDocument source = new XmlDocument();
            source.LoadXml(encryptedXml);
            return DecryptOfflineData(source);
        }

        /// <summary>
        /// Decrypts in place when NeedEncryption is true at the time of the call; otherwise the
        /// document is returned as stored, so an encrypted file read with the parameter off stays
        /// encrypted.
        /// </summary>
        private XmlElement DecryptOfflineData(XmlDocument src)
        {
            if (NeedEncryption)
            {
                CspParameters cspParams = new CspParameters();
                cspParams.KeyContainerName = "ENOffline";
                RSACryptoServiceProvider rsaKey = AcquireCsp(cspParams);

                EncryptedXml exml = new EncryptedXml(src);
                // The key name must match the KeyInfoName written by EncryptOfflineData, so
                // EncryptedXml can find which RSA key unwraps the AES key.
                exml.AddKeyNameMapping("sectionSetView", rsaKey);
                exml.DecryptDocument();
            }
            return src.DocumentElement;
        }

        /// <summary>
        /// Replaces the document's whole root element with an EncryptedData element: the content is
        /// encrypted with a new 256-bit AES key, and that key is RSA-encrypted and attached as an
        /// EncryptedKey named "sectionSetView" that points to the data by its Id.
        /// </summary>
        private void EncryptOfflineData(XmlDocument doc)
        {
            if (! NeedEncryption)
            {
                return;
            }
            // The inbox is removed from the collection element before encrypting, so it never ends
            // up in the data file; SaveInboxData stores it separately.
            XmlNode objectElement = doc.DocumentElement.SelectSingleNode("*");
            XmlNode inboxedSet = objectElement.SelectSingleNode("inBox|inbox");
			if (inboxedSet != null)
			{
				inboxedSet.ParentNode.RemoveChild(inboxedSet);
			}
            string encryptionID = "ENOffline";
            string keyID = "sectionSetView";
            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = "ENOffline";
            RSACryptoServiceProvider rsaKey = AcquireCsp(cspParams);
            // A new AES key is generated for each call, so every data file has its own content
            // key.
            RijndaelManaged symmetricKey = new RijndaelManaged();
            symmetricKey.KeySize = 256;
            EncryptedXml eXml = new EncryptedXml();
            byte[] encryptedData;
            try
            {
                // content=false encrypts the whole root element, tags included, which matches the
                // element type set on the EncryptedData below.
                encryptedData = eXml.EncryptData(doc.DocumentElement, symmetricKey, false);
            }
            catch (OutOfMemoryException)
            {
                // After an OutOfMemoryException the encryption is retried once after a full
                // garbage collection; a second failure propagates.
                System.GC.Collect();
                encryptedData = eXml.EncryptData(doc.DocumentElement, symmetricKey, false);
            }
            EncryptedData encryptedElement = new EncryptedData();
            encryptedElement.Type = EncryptedXml.XmlEncElementUrl;
            encryptedElement.Id = encryptionID;
            encryptedElement.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url);
            EncryptedKey encryptedKey = new EncryptedKey();
            // false selects PKCS#1 v1.5 padding, matching the RSA15 method recorded on the
            // EncryptedKey.
            byte[] encKey = EncryptedXml.EncryptKey(symmetricKey.Key, rsaKey, false);
            encryptedKey.CipherData = new CipherData(encKey);
            encryptedKey.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncRSA15Url);
            DataReference reference = new DataReference();
            reference.Uri = "#" + encryptionID;
            encryptedKey.AddReference(reference);
            // The EncryptedKey is attached to the data's KeyInfo, and its own KeyInfo names the
            // RSA key so decryption can map it through AddKeyNameMapping.
            encryptedElement.KeyInfo.AddClause(new KeyInfoEncryptedKey(encryptedKey));
            KeyInfoName infoName = new KeyInfoName();
            infoName.Value = keyID;
            encryptedKey.KeyInfo.AddClause(infoName);
            encryptedElement.CipherData.CipherValue = encryptedData;
            // false replaces the element itself rather than its content, so the document root
            // becomes the EncryptedData element.
            EncryptedXml.ReplaceElement(doc.DocumentElement, encryptedElement, false);

        }

        /// <summary>
        /// With encryption off, the same element is returned unchanged; with it on, a deep copy in
        /// a new document is encrypted and its EncryptedData root is returned, leaving the caller's
        /// element untouched.
        /// </summary>
        private XmlElement EncryptOfflineData(XmlElement n)
        {
            if (!NeedEncryption)
            {
                return n;
            }

            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.ImportNode(n, true));
            EncryptOfflineData(doc);
            return doc.DocumentElement;
        }

        /// <summary>
        /// Builds the summary kept in the collection index: the same element name and attributes,
        /// with children copied except that inbox and note sections are dropped and sectionSetView
        /// is replaced by an empty one marked offline="true".
        /// </summary>
        private XmlDocument SaveRootData(XmlElement dataNode)
        {
            XmlDocument rootDataDocument = new XmlDocument();
            rootDataDocument.AppendChild(rootDataDocument.CreateElement(dataNode.Name));
            XmlElement oCollection = rootDataDocument.DocumentElement;
            foreach (XmlAttribute a in dataNode.Attributes)
            {
                oCollection.SetAttribute(a.Name, a.Value);
            }
            foreach (XmlElement grandchild in dataNode.SelectNodes("*"))
            {
                // Unlisted children are copied in full, so anything besides the named elements
                // adds to the index size.
                switch (grandchild.Name)
                {
                    case "inbox":
                    case "inBox":
                    case "noteSections":
                        break;
                    // The marker tells readers of the summary that the full section set lives in
                    // the data file.
                    case "sectionSetView":
                        XmlElement oElement = (XmlElement)oCollection.AppendChild(rootDataDocument.CreateElement("sectionSetView"));
                        oElement.SetAttribute("offline", XmlConvert.ToString(true));
                        break;
                    default:
                        oCollection.AppendChild(rootDataDocument.ImportNode(grandchild, true));
                        break;
                }
            }
            return rootDataDocument;
        }

        /// <summary>
        /// Reads and decrypts the collection's data file and returns its first sectionSetView at
        /// any depth, or null when the data has none.
        /// </summary>
        internal XmlElement LoadSectionSetElement(ENCCollection collection)
		{
			XmlElement collectionData = GetCollectionData(collection.OfflineKey.Value);
			if (collectionData == null)
			{
				return null;
			}
			return (XmlElement) collectionData.SelectSingleNode("//sectionSetView");
		}
		
		/// <summary>
		/// Looks the collection up by online key; returns null when it is not cached.
		/// </summary>
		internal Key GetOfflineKey(ENCCollection collection)
        {
            XmlElement collectionElement = (XmlElement)LoadCollections().SelectSingleNode(string.Format("offlineCollection[@key=\"{0:D}\"]", collection.Key.Value));
            if (collectionElement == null)
            {
                return null;
            }
            return new Key(int.Parse(collectionElement.GetAttribute("offlineKey")));
        }

        /// <summary>
        /// Returns the stored reference data of every entry whose targetKey matches the child key.
        /// </summary>
        internal IEnumerable<ENCReference> GetParents(Key childKey)
        {
            List<ENCReference> result = new List<ENCReference>();
            
            XmlElement referencesElement = LoadReferences();
            XmlNodeList referenceNodes = referencesElement.SelectNodes(string.Format("offlineReference[@targetKey=\"{0}\"]", childKey.ToString()));
            foreach (XmlElement referenceElement in referenceNodes)
            {
                // Entries without reference data, which were created offline, are skipped.
                if (referenceElement.SelectSingleNode("reference") != null)
                {
                    result.Add((ENCReference)mConnection.References[(XmlElement) referenceElement.SelectSingleNode("reference")]);
                }
            }
            return result;
        }

        /// <summary>
        /// Brings the reference index in line with the server's full list of references: entries
        /// whose key is not listed are removed, listed ones are updated, and unlisted ones are
        /// added. The index is saved only when something changed.
        /// </summary>
        internal void SaveReferences(XmlNodeList xmlNodeList)
        {
            Dictionary<int, XmlElement> serialized = new Dictionary<int, XmlElement>();
            Dictionary<int, int> mergedSet = new Dictionary<int, int>();
            Dictionary<int, int> onlineCollectionKeyToOfflineKeyDict = new Dictionary<int, int>();
            // The duplicate question is asked at most once; after a Yes later duplicates are
            // skipped silently, and without an interactive session the first copy is kept without
            // asking.
            bool duplicateCheckDone = false;
            foreach (XmlElement referenceData in xmlNodeList)
            {
                int refKey = int.Parse(referenceData.GetAttribute("key"));
                if (serialized.ContainsKey(refKey))
                {
                    // In every case the first element with a given key is the one kept.
                    if (!duplicateCheckDone && Environment.UserInteractive)
                    {
                        if (MessageBox.Show("Duplicate references have been found to cache offline. \r\nThis indicates a data integrity problem. \r\nDo you still want to continue?", "Error Caching References Offline", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            duplicateCheckDone = true;
                        }
                        else
                        {
                            throw new OperationCanceledException();
                        }
                    }
                }
                else
                {
                    serialized.Add(int.Parse(referenceData.GetAttribute("key")), referenceData);
                }
            }

            // Maps online collection keys to offline keys so new entries can be addressed by
            // offline key; only collections with an online key appear here.
            foreach (XmlElement collectionElement in LoadCollections().SelectNodes("offlineCollection"))
            {
                if (collectionElement.HasAttribute("key"))
                {
                    int key = int.Parse(collectionElement.GetAttribute("key"));
                    if (!onlineCollectionKeyToOfflineKeyDict.ContainsKey(key))
                    {
                        onlineCollectionKeyToOfflineKeyDict.Add(key, int.Parse(collectionElement.GetAttribute("offlineKey")));
                    }
                }
            }
            XmlElement referencesElement = LoadReferences();
            XmlNodeList referenceNodes = referencesElement.SelectNodes("offlineReference");
            bool needSave = false;
            foreach (XmlElement referenceElement in referenceNodes)
            {
                if (referenceElement.HasAttribute("key"))
                {
                    // Entries created offline, which have no key, are left alone.
                    if (!serialized.ContainsKey(int.Parse(referenceElement.GetAttribute("key"))))
                    {
                        referenceElement.ParentNode.RemoveChild(referenceElement);
                        needSave = true;
                    }
                    else
                    {
                        int refKey = int.Parse(referenceElement.GetAttribute("key"));
                        XmlElement referenceData = serialized[refKey];
                        // The stored data is replaced whenever its XML text differs from the
                        // server's, so any textual difference counts as a change.
                        if (referenceElement.SelectSingleNode("reference") == null)
                        {
                            AppendDataElement(referenceElement, referenceData);
                            needSave = true;
                        }
                        else if (referenceElement.SelectSingleNode("reference").OuterXml != referenceData.OuterXml)
                        {
                            referenceElement.RemoveChild(referenceElement.SelectSingleNode("reference"));
                            AppendDataElement(referenceElement, referenceData);
                            needSave = true;
                        }

                        if (referenceElement.GetAttribute("name") != referenceData.GetAttribute("name"))
                        {
                            referenceElement.SetAttribute("name", referenceData.GetAttribute("name"));
                            needSave = true;
                        }
                        // A server position that reads as 0 never overwrites the stored one.
                        if (referenceElement.GetAttribute("position") != referenceData.GetAttribute("position") &&
                            NonNull.NonNullNumber(referenceData.GetAttribute("position")) != 0)
                        {
                            referenceElement.SetAttribute("position", referenceData.GetAttribute("position"));
                            needSave = true;
                        }
                        // Marks this key as merged so the loop below does not add a second entry
                        // for it.
                        mergedSet.Add(refKey, refKey);
                    }
                }
            }
            // Server references with no entry yet get a new one; the container must be cached and
            // the target must resolve to a collection with an offline key.
            foreach (KeyValuePair<int, XmlElement> source in serialized)
            {
                if (!mergedSet.ContainsKey(source.Key))
                {
                    XmlElement referenceData = source.Value;

                    // A missing container key in the map makes the indexer throw
                    // KeyNotFoundException.
                    XmlElement referenceElement = AppendOfflineReference(onlineCollectionKeyToOfflineKeyDict[int.Parse(referenceData.GetAttribute("collectionKey"))], 
                        ((ENCCollection)mConnection.Collections[new Key(referenceData.GetAttribute("targetKey"))]).OfflineKey.Value,
                        NonNull.NonNullNumber(referenceData.GetAttribute("position")),
                        referenceData.GetAttribute("name"));
                    referenceElement.SetAttribute("key", referenceData.GetAttribute("key"));
                    referenceElement.SetAttribute("targetKey", referenceData.GetAttribute("targetKey"));
                    AppendDataElement(referenceElement, referenceData);
                    needSave = true;
                }
            }
            if (needSave)
            {
                SaveReferences();
            }
        }
        
        /// <summary>
        /// Imports a deep copy of the reference data under the index entry; this copy is what
        /// GetReference, GetParents and GetChildren later turn back into ENCReference objects.
        /// </summary>
        private static void AppendDataElement(XmlElement rNode, XmlElement n)
        {
            XmlElement sNode = (XmlElement)rNode.AppendChild(rNode.OwnerDocument.ImportNode(n, true));
            if (sNode.SelectSingleNode("target") != null)   // don't duplicate target data
            {
                sNode.RemoveChild(sNode.SelectSingleNode("target"));
            }
        }

        /// <summary>
        /// Builds a collection's children from the reference index, keyed by 0-based position
        /// (stored position minus one).
        /// </summary>
        internal ENSortedList<int, IReference> GetChildren(ENCCollection collection)
        {
            ENSortedList<int, IReference> result = new ENSortedList<int, IReference>();
            XmlElement referencesElement = LoadReferences();
            XmlNodeList referenceNodes = referencesElement.SelectNodes(string.Format("offlineReference[@offlineCollectionKey=\"{0}\"]", collection.OfflineKey.ToString()));
            foreach (XmlElement referenceElement in referenceNodes)
            {
                // Entries with reference data become references built from that data.
                if (referenceElement.SelectSingleNode("reference") != null)
                {
                    result.Add(int.Parse(referenceElement.GetAttribute("position")) - 1, new ENCReference(mConnection, (XmlElement)referenceElement.SelectSingleNode("reference")));
                }
                else
                {
                    int cKey = int.Parse(referenceElement.GetAttribute("offlineTargetKey"));
                    string name = referenceElement.GetAttribute("name");
                    int position = int.Parse(referenceElement.GetAttribute("position"));
                    // Entries created offline are built from their cached data files and skipped
                    // when the file is gone.
                    if (File.Exists(GetCollectionDataPath(cKey)))
                    {
                        ENCCollection childCollection = new ENCCollection(new Key(cKey), name, mConnection);
                        ENCReference reference = new ENCReference(collection, childCollection, name, position - 1, mConnection);
                        childCollection.InitializeOffline(reference, GetCollectionData(cKey));
                        result.Add(reference.Index, reference);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Discards a new collection that cannot be created online, then walks its descendants
        /// breadth-first through the reference index and marks each one irreconcilable too.
        /// </summary>
        internal void MarkIrreconcilableChanges(Reconciliation rec, IDictionary<Key, Reconciliation> reconciliations)
        {
            Queue<Key> q = new Queue<Key>();
            // Only the reference that points to this collection is removed, so the references from
            // it to its children are still there for the walk.
            DeleteNewCollection(rec);
            q.Enqueue(rec.OfflineKey);
            while (q.Count > 0)
            {
                Key container = q.Dequeue();
                XmlNodeList referenceNodes = LoadReferences().SelectNodes(string.Format("offlineReference[@offlineCollectionKey=\"{0:D}\"]", container.Value));
                foreach (XmlElement referencElement in referenceNodes)
                {
                    Key child = new Key(referencElement.GetAttribute("offlineTargetKey"));
                    Reconciliation childRec = reconciliations[child];
                    // Every descendant must have an entry in reconciliations; the prefix check
                    // stops a collection from being marked twice and keeps it from being queued
                    // again.
                    if (!childRec.Description.StartsWith("Irreconcilable"))
                    {
                        childRec.Description = "Irreconcilable " + childRec.Description;
                        q.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the reference pointing to the collection, its index entry and its folder, saving
        /// each index in turn; the reference and index entry must both exist.
        /// </summary>
        private void DeleteNewCollection(Reconciliation rec)
        {
            XmlElement referenceElement = (XmlElement)LoadReferences().SelectSingleNode(string.Format("offlineReference[@offlineTargetKey=\"{0}\"]", rec.OfflineKey.ToString()));
            referenceElement.ParentNode.RemoveChild(referenceElement);
            SaveReferences();

            XmlElement collectionElement = (XmlElement) LoadCollections().SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0}\"]", rec.OfflineKey.ToString()));
            collectionElement.ParentNode.RemoveChild(collectionElement);
            SaveCollections();

            DeleteCollectionData(rec.OfflineKey.Value);
        }

        /// <summary>
        /// Replaces the offline copy with the server data held in the reconciliation, dropping the
        /// offline edits.
        /// </summary>
        internal void RevertCollection(Reconciliation rec)
        {
            UpdateChangedCollection(rec.OfflineKey, rec.dataNode);
        }

        /// <summary>
        /// Shows the reconcile dialog and, on OK, acts on each reconciliation by its description;
        /// cancelling throws OperationCanceledException.
        /// </summary>
        internal void ShowReconciliations(Dictionary<Key, Reconciliation> reconciliations, ENCCollections offlineCollections, Dictionary<string, XmlElement> colDict, Dictionary<Key, Reconciliation> newColDict)
        {
            frmReconcile frm = new frmReconcile();
            // The wait cursor is turned off while the dialog is open and restored in the finally
            // block.
            bool waitCursor = ENCConnection.UseWaitCursor;
            ENCConnection.UseWaitCursor = false;
			XmlDocument src;
            XmlElement results;
            StatusEventArgs status = mConnection.StartStatus("Synchronizing Offline Data...");
            try
            {
                frm.Initialize(reconciliations, mConnection, offlineCollections);
                mConnection.InitializeFormControlIcon(frm);
                if (frm.ShowDialog() == DialogResult.OK)
                {
                    if (reconciliations.Count > 0)
                    {
                        foreach (Reconciliation rec in reconciliations.Values)
                        {
                            // "Content Changed": the collection is locked on the server, the
                            // stored commands are replayed together with a release and a getData,
                            // and the returned state replaces both the offline copy and the
                            // colDict entry.
                            if (rec.Description == "Content Changed")
                            {
                                src = new XmlDocument();
                                EndSessionAndGrab(rec, null);
                                // rec.Changes is the command document stored offline; the release
                                // and getData are appended to it so one round trip applies the
                                // edits, unlocks the collection and returns its new state.
                                src.LoadXml(rec.Changes);

                                AppendGetCollectionCommand(src, rec.Key);

                                results = mConnection.DoCommands(src);
                                XmlNodeList commands = results.SelectNodes("*");
                                // getData is the last command, and its first child is the
                                // collection element.
                                XmlNode lastCommand = commands[commands.Count - 1];
                                XmlElement n = (XmlElement)lastCommand.FirstChild;

                                UpdateChangedCollection(rec.OfflineKey, n);
                                if (colDict.ContainsKey(rec.Key.ToString()))
                                {
                                    colDict.Remove(rec.Key.ToString());
                                }
                                colDict.Add(rec.Key.ToString(), n);
                            }
                            else if (rec.Description == "Irreconcilable Changes")
                            {
                                // The offline content is sent as a new inbox section first, which
                                // may replace the colDict entry, so the server data is read
                                // afterwards to reset the offline copy.
                                AddVersionToInbox(rec, colDict);
                                XmlElement oldData = colDict[rec.Key.ToString()];
                                UpdateChangedCollection(rec.OfflineKey, oldData);
                            }
                            else if (rec.Description.StartsWith("Irreconcilable"))
                            {
                                // Any other irreconcilable description belongs to a new
                                // collection, which is discarded.
                                DeleteNewCollection(rec);
                            }
                            else
                            {
                                // The remaining descriptions belong to new collections that can be
                                // created; they are passed back for creation.
                                newColDict.Add(rec.OfflineKey, rec);
                            }
                        }
                    }
                }
                else
                {
                    // Dialog cancelled: the exception ends synchronisation and the finally block
                    // still restores the cursor and status.
                    throw new OperationCanceledException();
                }
            }
            finally
            {
                frm.Dispose();
                ENCConnection.UseWaitCursor = waitCursor;
                mConnection.EndStatus(status);
            }
        }

        /// <summary>
        /// Sends the offline version of a collection to the server as a new section in that
        /// collection's inbox and refreshes its colDict entry from the response.
        /// </summary>
        private void AddVersionToInbox(Reconciliation rec, Dictionary<string, XmlElement> colDict)
        {
            XmlDocument src = new XmlDocument();
            
            // add a section to the inbox of the online collection
            //    rec.Key.Value
            // containing the local data (rec.OfflineData)

            XmlElement cmd = XmlCommand.AppendCommand(src, "addSection");
            XmlElement objectElement = (XmlElement)cmd.AppendChild(src.CreateElement("object"));
            XmlElement container = (XmlElement)objectElement.AppendChild(src.CreateElement("collection"));
            container.SetAttribute("key", rec.Key.ToString());
            container.AppendChild(src.CreateElement("inBox"));
            XmlElement sourceElement = (XmlElement)cmd.AppendChild(src.CreateElement("source"));
			// This only happens when the "offline version section type" parameter names an
			// existing section type; otherwise nothing is sent and colDict is left as it was.
			string sectionTypeName = mConnection.GetParameterValue("offline version section type");
			if (sectionTypeName.Length > 0 && mConnection.SectionTypes.ContainsName(sectionTypeName))
			{
				ISectionType sectionType = mConnection.SectionTypes[sectionTypeName];
				// The sections to send are taken from the offline data's sectionSetView.
				XmlNodeList sectionElements = rec.OfflineData.SelectNodes("sectionSetView/section");
				// produce a data element for a new section of that type
				sectionType.SectionSet[0].AppendData(sourceElement, "export");
				// the contents of that section should the offline collection
				XmlElement sourceSectionSetView = (XmlElement)sourceElement.SelectSingleNode("section/object/subsection/sectionSetView");
				foreach (XmlElement en in sectionElements)
				{
					sourceSectionSetView.AppendChild(sourceSectionSetView.OwnerDocument.ImportNode(en, true));
				}
				// sectionCount on the new section's section set is set to the number of sections
				// copied in.
				sourceSectionSetView.SetAttribute("sectionCount", sectionElements.Count.ToString());
				// get the data back (for recache list)
				cmd = XmlCommand.AppendCommand(src, "getData");
				// A startup-depth getData follows the addSection in the same request so the
				// refreshed collection comes back in one round trip.
				cmd.SetAttribute("depth", RetrieveData.EDepth.startup.ToString());
				container = (XmlElement)cmd.AppendChild(src.CreateElement("collection"));
				container.SetAttribute("key", rec.Key.ToString());
				XmlElement results = mConnection.DoCommands(src);
				// The old entry is removed before the new one is added.
				colDict.Remove(rec.Key.ToString());
				colDict.Add(rec.Key.ToString(), (XmlElement)results.SelectSingleNode("getData/collection"));
			}
		}

        /// <summary>
        /// Appends a release of the collection followed by a startup-depth getData of it, so the
        /// replayed commands end by unlocking and re-reading the collection.
        /// </summary>
        private void AppendGetCollectionCommand(XmlDocument src, Key collectionKey)
        {
            XmlElement cmd;

            cmd = XmlCommand.AppendCommand(src, "release");
            XmlElement objectNode = src.CreateElement("object");
            cmd.AppendChild(objectNode);
            XmlElement collectionNode = src.CreateElement("collection");
            objectNode.AppendChild(collectionNode);
            collectionNode.SetAttribute("key", collectionKey.ToString());
            cmd = XmlCommand.AppendCommand(src, "getData");

            collectionNode = src.CreateElement("collection");
            cmd.AppendChild(collectionNode);
            collectionNode.SetAttribute("key", collectionKey.ToString());

            cmd.SetAttribute("depth", RetrieveData.EDepth.startup.ToString());
        }

        /// <summary>
        /// Builds a grab command for a collection, preceded by a close of the given session when
        /// endSessionKey is not null.
        /// </summary>
        private XmlDocument GrabCommand(Key collectionKey, Key endSessionKey)
        {
            
            XmlDocument tempDoc = new XmlDocument();
            XmlElement cmd;
            XmlElement objectNode;
            XmlElement collectionNode;

            // The close goes first, so the other session's lock is gone before the grab is
            // attempted.
            if (endSessionKey != null)
            {
                cmd = XmlCommand.AppendCommand(tempDoc, "close");
                objectNode = tempDoc.CreateElement("object");
                XmlElement sessionNode = tempDoc.CreateElement("session");
                sessionNode.SetAttribute("key", endSessionKey.ToString());
                cmd.AppendChild(objectNode);
                objectNode.AppendChild(sessionNode);
            }

            cmd = XmlCommand.AppendCommand(tempDoc, "grab");
            objectNode = tempDoc.CreateElement("object");
            cmd.AppendChild(objectNode);
            collectionNode = tempDoc.CreateElement("collection");
            objectNode.AppendChild(collectionNode);
            collectionNode.SetAttribute("key", collectionKey.ToString());
            return tempDoc;
        }

        /// <summary>
        /// Locks a collection for this session, offering to end another session of the same user
        /// that holds it.
        /// </summary>
        private void EndSessionAndGrab(Reconciliation rec, Key endSessionKey)
        {
            XmlDocument src;
            XmlElement results;
            src = GrabCommand(rec.Key, endSessionKey);
            results = mConnection.DoCommands(src);
            XmlElement grabbedCollectionData = (XmlElement)results.SelectSingleNode("grab");
            if (grabbedCollectionData == null)
            {
                throw new FrameworkException("the grab command failed");
            }
            // A grab that returns a different session key means the lock is held elsewhere.
            if (grabbedCollectionData.GetAttribute("sessionKey") != mConnection.Session.Key.ToString())
            {
                string cNameForMessage = string.Format("{0} \"{1}\"", GetCollectionTypeName(rec), rec.Name);
                // When the lock belongs to the logged-in user, a Yes answer retries with that
                // session closed first; the retry can ask again if the lock is still held.
                if (grabbedCollectionData.GetAttribute("ownerKey") == mConnection.LoggedInUserKey.ToString())
                {
                    if (MessageBox.Show(
                        string.Format("The {0} is locked by another session (#{1}) to which you are (or were) connected and can only be changed from within that session.\n\nDo you want to end that session, unlock {0} and continue?", cNameForMessage, grabbedCollectionData.GetAttribute("sessionKey")),
                        "Error Establishing Exclusive Control", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    {
                        throw new OperationCanceledException();
                    }
                    else
                    {
                        EndSessionAndGrab(rec, new Key(grabbedCollectionData.GetAttribute("sessionKey")));
                    }
                }
                else
                {
                    // A lock held by another person cannot be taken over; the error names the
                    // owner and session.
                    throw new FrameworkException(string.Format("the {0} is in use by {1} (session #{2})", cNameForMessage, grabbedCollectionData.GetAttribute("ownerName"), grabbedCollectionData.GetAttribute("sessionKey")));
                }
            }
        }

        /// <summary>
        /// Clears the changed mark and deletes the Changes file; the data file is left as it is.
        /// </summary>
        private void ClearChangedCollection(Key offlineKey)
        {
            XmlElement collectionsElement = LoadCollections();
            XmlElement collectionElement = (XmlElement)collectionsElement.SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", offlineKey.Value));
            if (collectionElement.HasAttribute("hasChanges"))
            {
                collectionElement.RemoveAttribute("hasChanges");
            }
            SaveCollections();
            DeleteCollectionChanges(offlineKey.Value);
        }

        /// <summary>
        /// Replaces a collection's offline copy with server data: data and inbox files,
        /// lastActionKey (removed when the element has none), name, root summary and index, and
        /// deletes the pending changes.
        /// </summary>
        private void UpdateChangedCollection(Key offlineKey, XmlElement n)
        {
            SaveCollectionData(offlineKey.Value, n);
            SaveInboxData(offlineKey.Value, n);

            XmlElement collectionsElement = LoadCollections();
            XmlElement collectionElement = (XmlElement)collectionsElement.SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", offlineKey.Value));
            
            // The cached lastActionKey always follows the element, so a later reconcile compares
            // against what was just stored.
            if (n.HasAttribute("lastActionKey"))
            {
                collectionElement.SetAttribute("lastActionKey", n.GetAttribute("lastActionKey"));
            }
            else
            {
                if (collectionElement.HasAttribute("lastActionKey"))
                {
                    collectionElement.RemoveAttribute("lastActionKey");
                }
            }
            collectionElement.SetAttribute("name", GetCollectionName(n));

            if (collectionElement.HasAttribute("hasChanges"))
            {
                collectionElement.RemoveAttribute("hasChanges");
            }
            AppendCollectionRootData(collectionElement, n);
            SaveCollections();
            DeleteCollectionChanges(offlineKey.Value);
        }

        /// <summary>
        /// A section type's name is on its collection child; any other element carries its own name
        /// attribute.
        /// </summary>
        private string GetCollectionName(XmlElement n)
        {
            if (n.LocalName == "sectionType")
            {
				return n.SelectSingleNode("collection/@name").InnerText;
			}
            return n.GetAttribute("name");
        }

        /// <summary>
        /// Deletes the collection's whole folder, including data, inbox, Changes and section-cell
        /// files.
        /// </summary>
        private void DeleteCollectionData(int offlineKey)
        {
            string folderPath = GetCollectionFolderPath(offlineKey);
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }

        /// <summary>
        /// Removing the Changes file ends the pending-edit state on disk; hasChanges in the index
        /// is handled by the callers.
        /// </summary>
        private void DeleteCollectionChanges(int offlineKey)
        {
            string changePath = GetCollectionChangesPath(offlineKey);
            if (File.Exists(changePath))
            {
                File.Delete(changePath);
            }
        }

        /// <summary>
        /// Reads and decrypts the data file and returns the collection's element, the single child
        /// of the collection wrapper; a missing file makes Load throw.
        /// </summary>
        private XmlElement GetCollectionData(int offlineKey)
        {
            XmlDocument sourceDoc = new XmlDocument();
            sourceDoc.Load(GetCollectionDataPath(offlineKey));
            DecryptOfflineData(sourceDoc);
            return (XmlElement)sourceDoc.DocumentElement.SelectSingleNode("*");
        }

        /// <summary>
        /// Wraps the collection element, encrypted when NeedEncryption is true, in a collection
        /// wrapper and writes the data file, creating folders first.
        /// </summary>
        private void SaveCollectionData(int offlineKey, XmlElement n)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement) doc.AppendChild(doc.CreateElement("collection"));
            // The encrypted form replaces only the child, so the wrapper stays plain and
            // decrypting leaves the element as the wrapper's first child.
            root.AppendChild(doc.ImportNode(EncryptOfflineData(n), true));
            CheckCollectionFolderPath(offlineKey);
            doc.Save(GetCollectionDataPath(offlineKey));
        }

        /// <summary>
        /// Copies the element's inbox to its own file.
        /// </summary>
        private void SaveInboxData(int offlineKey, XmlElement n)
        {
			XmlDocument doc = new XmlDocument();
			XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("collection"));
            // Both spellings of the inbox element are accepted.
            XmlNode inboxElement = n.SelectSingleNode("inBox|inbox");
			if (inboxElement != null)
            {
				root.AppendChild(doc.ImportNode(inboxElement, true));
				CheckCollectionFolderPath(offlineKey);
				doc.Save(GetCollectionInboxPath(offlineKey));
            }
			else
			{
				// Without an inbox, any earlier inbox file is deleted so an old inbox does not
				// come back through AppendInboxData.
				if (File.Exists(GetCollectionInboxPath(offlineKey)))
				{
					File.Delete(GetCollectionInboxPath(offlineKey));
				}
			}
		}

        /// <summary>
        /// Creates online a collection that was made offline, inside the container its reference
        /// points to; that container's index entry must now carry an online key.
        /// </summary>
        internal void ReconcileNewCollection(Reconciliation rec)
        {
            XmlElement referenceElement = (XmlElement)LoadReferences().SelectSingleNode(string.Format("offlineReference[@offlineTargetKey=\"{0:D}\"]", rec.OfflineKey.Value));

            int collectionOfflineKey = int.Parse(referenceElement.GetAttribute("offlineCollectionKey"));
            XmlElement collectionElement = (XmlElement)LoadCollections().SelectSingleNode(string.Format("offlineCollection[@offlineKey=\"{0:D}\"]", collectionOfflineKey));
            Key collectionKey = new Key(collectionElement.GetAttribute("key"));
            XmlElement n = rec.OfflineData;
            ICollectionType collectionType;
            XmlElement collectionTypeElement = (XmlElement)n.SelectSingleNode("collectionType");
            // The type is looked up by name first, then by key; an ArgumentException from either
            // lookup is treated as no type.
            try
            {
                if (collectionTypeElement == null)
                {
                    collectionType = null;
                }
                else if (collectionTypeElement.HasAttribute("name"))
                {
                    collectionType = mConnection.CollectionTypes[collectionTypeElement.GetAttribute("name")];
                }
                else if (collectionTypeElement.HasAttribute("key"))
                {
                    collectionType = mConnection.CollectionTypes[new Key(collectionTypeElement.GetAttribute("key"))];
                }
                else
                {
                    collectionType = null;
                }
            }
            catch (ArgumentException)
            {
                collectionType = null;
            }
            // Without a resolved type nothing is created and the offline copy stays as it is.
            if (collectionType != null)
            {
                ENCCollection container = (ENCCollection) mConnection.Collections[collectionKey];
                // The offline key goes onto the data and the name attribute is removed from it,
                // because the name is passed separately as rec.Name.
                n.SetAttribute("offlineKey", rec.OfflineKey.ToString());
                if (n.HasAttribute("name"))
                {
                    n.RemoveAttribute("name");
                }
                container.AddCollection((ENCCollectionType)collectionType, NonNull.NonNullBoolean(n.GetAttribute("isTemplate")), true, mConnection.LoggedInUserKey, rec.Name, n);
            }
        }

        /// <summary>
        /// Loads every cached collection with its index name and inbox applied, returning section
        /// types first, then collection types, then data collections.
        /// </summary>
        internal IEnumerable<XmlElement> LoadOfflineCollections()
        {
            List<XmlElement> result = new List<XmlElement>();
            XmlElement collectionsElement = LoadCollections();
            foreach (XmlElement collectionElement in collectionsElement.SelectNodes("offlineCollection[@type=\"sectionType\"]"))
            {
                int offlineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
                string name = collectionElement.GetAttribute("name");
                XmlElement dataNode = LoadCollectionData(offlineKey);
                // For section types the name goes on the collection child, matching where
                // GetCollectionName reads it.
                dataNode.SelectSingleNode("collection/@name").InnerText = name;
                AppendInboxData(offlineKey, (XmlElement)dataNode.SelectSingleNode("collection"));
                result.Add(dataNode);
            }
            foreach (XmlElement collectionElement in collectionsElement.SelectNodes("offlineCollection[@type=\"collectionType\"]"))
            {
                int offlineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
                string name = collectionElement.GetAttribute("name");
                XmlElement dataNode = LoadCollectionData(offlineKey);
                dataNode.SetAttribute("name", name);
                AppendInboxData(offlineKey, dataNode);
                result.Add(dataNode);
            }
            foreach (XmlElement collectionElement in collectionsElement.SelectNodes("offlineCollection[@type=\"data\"]"))
            {
                int offlineKey = int.Parse(collectionElement.GetAttribute("offlineKey"));
                string name = collectionElement.GetAttribute("name");
                XmlElement dataNode = LoadCollectionData(offlineKey);
                dataNode.SetAttribute("name", name);
                AppendInboxData(offlineKey, dataNode);
                result.Add(dataNode);
            }
            return result;
        }

        /// <summary>
        /// Replaces the data's inbox with the one from the inbox file and sets inboxSectionCount to
        /// the number of sections/section elements in it, or "0" when there is no file or the file
        /// has no inbox.
        /// </summary>
        private void AppendInboxData(int offlineKey, XmlElement dataNode)
        {
            string fileName = GetCollectionInboxPath(offlineKey);
            // The stripped data file may still hold an inbox when it was written unencrypted, so
            // any inbox present is removed first to avoid two.
            XmlNode n = dataNode.SelectSingleNode("inBox|inbox");
			if (n != null)
			{
				dataNode.RemoveChild(n);
			}
			// Both spellings of the inbox element are accepted in the file.
			if (File.Exists(fileName))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(fileName);
                n = doc.DocumentElement.SelectSingleNode("inBox|inbox");
				if (n != null)
				{
					dataNode.AppendChild(dataNode.OwnerDocument.ImportNode(n,true));
					dataNode.SetAttribute("inboxSectionCount", n.SelectNodes("sections/section").Count.ToString());
				}
				else
				{
					dataNode.SetAttribute("inboxSectionCount", "0");
				}
			}
			else
			{
                dataNode.SetAttribute("inboxSectionCount", "0");
			}
		}

        /// <summary>
        /// Returns empty strings when the Changes file is missing or cannot be parsed;
        /// SaveSectionSet treats empty stored changes as a fresh start.
        /// </summary>
        private void LoadCollectionChanges(int offlineKey, out string oldChanges, out string oldChangeDescriptions)
        {
            string changePath = GetCollectionChangesPath(offlineKey);
            if (! File.Exists(changePath))
            {
                oldChanges = "";
                oldChangeDescriptions = "";
                return;
            }
            XmlDocument sourceDoc = new XmlDocument();
            try
            {
                sourceDoc.Load(changePath);
                // The stored changes are the single child of "changes", and the descriptions are
                // the text of the CDATA section under "changeDescriptions".
                oldChanges = sourceDoc.DocumentElement.SelectSingleNode("changes/*").OuterXml;
                oldChangeDescriptions = ((XmlCDataSection)(sourceDoc.DocumentElement.SelectSingleNode("changeDescriptions").FirstChild)).Data;
            }
            catch (XmlException)
            {
                oldChanges = "";
                oldChangeDescriptions = "";
            }

        }

        /// <summary>
        /// Writes the data file first, which also creates the folders, then the Changes file as a
        /// collection element holding the command document under "changes" and the descriptions as
        /// CDATA under "changeDescriptions".
        /// </summary>
        private void SaveCollectionData(int offlineKey, XmlElement n, string newChanges, string newDescriptions)
        {
            SaveCollectionData(offlineKey, n);
            string collectionChangesPath = GetCollectionChangesPath(offlineKey);
            XmlDocument doc = new XmlDocument();
            XmlElement root = (XmlElement) doc.AppendChild(doc.CreateElement("collection"));
            XmlElement changesElement = (XmlElement) root.AppendChild(doc.CreateElement("changes"));
            XmlElement changeDescriptionsElement = (XmlElement) root.AppendChild(doc.CreateElement("changeDescriptions"));
            XmlDocument changesDoc = new XmlDocument();
            // newChanges must be well-formed XML, because it is parsed again here.
            changesDoc.LoadXml(newChanges);
            changesElement.AppendChild(doc.ImportNode(changesDoc.DocumentElement, true));
            // CDATA keeps the newline-separated descriptions as they are, and both readers take
            // the text from this section.
            changeDescriptionsElement.AppendChild(doc.CreateCDataSection(newDescriptions));
            doc.Save(collectionChangesPath);
        }

        /// <summary>
        /// Same result as GetCollectionData(int): the decrypted collection element from the data
        /// file.
        /// </summary>
        private XmlElement LoadCollectionData(int offlineKey)
        {
            string dataPath = GetCollectionDataPath(offlineKey);
            XmlDocument sourceDoc = new XmlDocument();
            sourceDoc.Load(dataPath);
            DecryptOfflineData(sourceDoc);
            return (XmlElement)sourceDoc.DocumentElement.SelectSingleNode("*");
        }

        /// <summary>
        /// Returns the saved parameters root, or a new empty personParameters element from a new
        /// document when no file exists.
        /// </summary>
        internal XmlElement GetPersonParameters()
        {			
            XmlDocument doc = new XmlDocument();
            string personParametersPath = PersonParametersPath;
            if (! File.Exists(personParametersPath))
            {
                return doc.CreateElement("personParameters");
            }
			doc.Load(personParametersPath);
			return doc.DocumentElement;
		}

		/// <summary>
		/// Writes one personParameter per pair with name and data attributes, replacing the whole
		/// file; it does not create the person folder itself.
		/// </summary>
		internal void SavePersonParameters(Dictionary<string, string> personParameters)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement personParametersElement = doc.CreateElement("personParameters");
			doc.AppendChild(personParametersElement);
			foreach (KeyValuePair<string, string> parameter in personParameters)
			{
				XmlElement parameterElement = doc.CreateElement("personParameter");
				personParametersElement.AppendChild(parameterElement);
				parameterElement.SetAttribute("name", parameter.Key);
                parameterElement.SetAttribute("data", parameter.Value);
            }
            doc.Save(PersonParametersPath);
		}

        /// <summary>
        /// Saves a deep copy of the given element as the whole file, creating the person folder
        /// chain first.
        /// </summary>
        internal void SavePersonParameters(XmlElement personParametersElement)
        {
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.ImportNode(personParametersElement, true));
            CheckPersonFolderPath();
			doc.Save(PersonParametersPath);
        }

        #endregion

        #region ISectionCell Table Cell data
        /// <summary>
        /// Saves a deep copy of one table cell's data to its TC file, creating the folder chain
        /// down to the section-cell folder first.
        /// </summary>
        public void MirrorTableCellData(ISectionCell sectionCell, int row, int col, XmlElement dataNode)
        {
            XmlDocument doc = new XmlDocument();
            string offlineTableCellDataPath = GetTableCellPath(sectionCell, row, col);
            doc.AppendChild(doc.ImportNode(dataNode, true));
            CheckSectionCellFolderPath(sectionCell);
            doc.Save(offlineTableCellDataPath);
        }

        /// <summary>
        /// Adds the cached table cells of one row to contents, keyed "row;column" in decimal,
        /// without overwriting keys already present. It returns without doing anything when the
        /// section's collection is null, the collection has no offline key, or the section has no
        /// key.
        /// </summary>
        public void CheckOfflineTableCellData(ISectionCell sectionCell, int row, IDictionary<string, XmlElement> contents)
        {
            ICollection collection = sectionCell.Section.SectionSet.Collection;
            if (collection == null)
            {
                return;
            }
            if (((ENCCollection)collection).OfflineKey == null)
            {
                return;
            }
            if (sectionCell.Section.Key == null)
            {
                return;
            }
            string folder = GetSectionCellFolderPath(sectionCell);
            if (Directory.Exists(folder))
            {
                // The row goes into the file pattern as eight hex digits, so only that row's files
                // are listed.
                string[] rowFiles = Directory.GetFiles(folder, string.Format("TC{0:X8}-*.enxml", row));
                foreach (string filePath in rowFiles)
                {
                    // The column is the hex text after the last '-': "TC00000003-0000001A.enxml"
                    // gives "0000001A", which is 26, so the key is "3;26".
                    string trimFilePath = filePath.Substring(0, filePath.Length - ".enxml".Length);
                    string[] pathSegments = trimFilePath.Split('-');
                    string col = pathSegments[pathSegments.Length - 1];
                    int columnNumber = 0;
                    foreach (char c in col)
                    {
                        // Characters that are not hex digits are skipped while the number is
                        // built.
                        if (Uri.IsHexDigit(c))
                        {
                            columnNumber = (columnNumber * 16) + Uri.FromHex(c);
                        }
                    }
                    // Existing entries win, so cells the caller already holds are not replaced by
                    // cached ones.
                    if (!contents.ContainsKey(row.ToString() + ";" + columnNumber.ToString()))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(filePath);
                        contents.Add(row.ToString() + ";" + columnNumber.ToString(), doc.DocumentElement);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached grid when its file loads; otherwise it returns a placeholder getGrid
        /// element inside a result root, holding a single field with the text "Offline".
        /// </summary>
        public XmlElement GetGridContents(ISectionCell sectionCell)
        {
            XmlDocument doc = new XmlDocument();
            string offlineGridContentsPath = GetSectionCellPath(sectionCell);
            if (File.Exists(offlineGridContentsPath))
            {
                try
                {
                    doc.Load(offlineGridContentsPath);
                    return doc.DocumentElement;
                }
                catch (Exception)
                {
                    // an unreadable file falls back to the offline placeholder
                }
            }
            // The placeholder returns the getGrid element, while a loaded file returns its own
            // root element.
            XmlElement result = (XmlElement)((XmlElement)doc.AppendChild(doc.CreateElement("result"))).AppendChild(doc.CreateElement("getGrid"));
            result.AppendChild(doc.CreateElement("field")).InnerText = "Offline";
            return result;
        }

        /// <summary>
        /// Saves a deep copy of the grid contents to the SC file beside the section-cell folder.
        /// </summary>
        public void MirrorGridContents(ISectionCell sectionCell, XmlElement gridContents)
        {
            XmlDocument doc = new XmlDocument();
            string offlineGridContentsPath = GetSectionCellPath(sectionCell);
            doc.AppendChild(doc.ImportNode(gridContents, true));
            // Only the collection folder is needed, since the grid file sits directly in it.
            CheckCollectionFolderPath((ENCCollection)sectionCell.Section.SectionSet.Collection);
            doc.Save(offlineGridContentsPath);
        }
        #endregion

        #region PersonFieldConfig

        /// <summary>
        /// Returns the CDATA text of the field's entry, or "" when the field has none.
        /// </summary>
        public string GetPersonFieldConfig(IField field)
        {
            XmlElement personFieldConfigElement = LoadPersonFieldConfig();
            XmlElement personFieldElement = (XmlElement) personFieldConfigElement.SelectSingleNode(string.Format("personField[@key=\"{0}\"]", ((IENKeyedObject)field).Key.Value));
            if (personFieldElement == null)
            {
                return "";
            }
            else
            {
                return ((XmlCDataSection)personFieldElement.ChildNodes[0]).Data;
            }
        }

        /// <summary>
        /// Creates or updates the field's entry and saves the field settings file right away; the
        /// entry's first child is expected to be the CDATA section this method wrote.
        /// </summary>
        public void MirrorPersonFieldConfig(IField field, string config)
        {
            XmlElement personFieldConfigElement = LoadPersonFieldConfig();
            XmlElement personFieldElement = (XmlElement)personFieldConfigElement.SelectSingleNode(string.Format("personField[@key=\"{0}\"]", ((IENKeyedObject) field).Key.Value));
            if (personFieldElement == null)
            {
                personFieldElement = (XmlElement) personFieldConfigElement.AppendChild(personFieldConfigElement.OwnerDocument.CreateElement("personField"));
                personFieldElement.SetAttribute("key", ((IENKeyedObject)field).Key.ToString());
                personFieldElement.AppendChild(personFieldElement.OwnerDocument.CreateCDataSection(config));
            }
            else
            {
                ((XmlCDataSection)personFieldElement.ChildNodes[0]).Data = config;
            }
            // Saved directly through the cached document; LoadPersonFieldConfig has already
            // created the person folder.
            personFieldConfigElement.OwnerDocument.Save(PersonFieldConfigPath);
        }
        #endregion

    }
}
