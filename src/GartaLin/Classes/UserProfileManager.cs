/*
 * Keeps the player profiles and a shared key-value settings table on disk, under a per-user folder
 * in local application data. The constructor, reached through GetInstance, reads profiles.dat as
 * an array of names. It then loads each profile from profile.dat inside a folder named by GetHash
 * of that name, and reads settings.dat into the static storage table. Creating or removing a
 * profile changes the in-memory array and then calls Save, which rewrites the name list, every
 * profile file and the settings file. The current profile is whichever one has its selected flag
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using GartaLin.Utils;

//DOCS: This class controls everything about the player profiles

namespace GartaLin.Classes
{
    public class UserProfileManager
    {
        public static UserProfileManager instance;
        public UserProfile[] profiles = new UserProfile[0];
        /// <summary>
        /// Static, so the settings getters work without an instance; the constructor replaces it
        /// only when settings.dat exists.
        /// </summary>
        public static Hashtable storage = new Hashtable();

        public UserProfileManager()
        {
            // The constructor stores itself here, which is how GetInstance obtains the object it
            // creates.
            instance = this;

            // The name list is read only when the file exists and passes the serializer's check;
            // otherwise profiles stays empty and no file is touched.
            if (File.Exists(GetSaveDirectory() + "profiles.dat") && BinarySerializer.CheckDeserialize(GetSaveDirectory() + "profiles.dat"))
            {
                string[] names = BinarySerializer.Deserialize(GetSaveDirectory() + "profiles.dat") as string[];
                // If the file holds something other than a string array, the cast gives null and
                // the else branch deletes the whole save folder.
                if (names != null)
                {

                
                profiles = new UserProfile[names.Length];
                    
                for (int i = 0; i < names.Length; i++)
                {                   
                        
                        // Each profile lives at the save folder plus GetHash(name)/profile.dat, so
                        // the same name always maps to the same folder.
                        string path = GetSaveDirectory() + System.IO.Path.Combine(GetHash(names[i]), "profile.dat");

                        if (BinarySerializer.CheckDeserialize(path))
                        {                                               
                            profiles[i] = BinarySerializer.Deserialize(path) as UserProfile;                          
                        }
                        else
                        {
                            // An unreadable profile file is replaced by a fresh profile with the
                            // listed name, so the array keeps one entry per listed name.
                            profiles[i] = new UserProfile(names[i]);
                        }
                    }

                }
                else
                {
                    Clear();
                }
            }

            if (File.Exists(GetSaveDirectory() + "settings.dat"))
            {
                    if (BinarySerializer.CheckDeserialize(GetSaveDirectory() + "settings.dat"))
                    {
                        storage = BinarySerializer.Deserialize(GetSaveDirectory() + "settings.dat") as Hashtable;
                    }
                    else
                    {
                        storage = new Hashtable();
                    }                
            }
        }

        public static string GetSaveDirectory()
        {
            // Every call rebuilds the path and creates the folder if it is missing, so callers can
            // write into it at once, including after Clear has deleted it.
            string userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            userPath = System.IO.Path.Combine(userPath, "ZentevelStudio/AliciaQuatermain4_SE/");

            if (!Directory.Exists(userPath))
            {               
                    Directory.CreateDirectory(userPath);                
            }

            return userPath;
        }

        public int GetCurrentProfileIndex()
        {
            for(int i = 0; i < profiles.Length; i++)
            {
                if (profiles[i].selected)
                {
                    return i; 
                }
            }

            // Returns 0 when no profile is selected, and also when the array is empty, where 0 is
            // not a valid index.
            return 0; 
        }

        public void RemoveProfile(int idx)
        {
            // The file is deleted before its folder; Directory.Delete without the recursive flag
            // throws if anything else remains in the folder, and then the array and the name list
            // are left unchanged.
            File.Delete(GetSaveDirectory() + System.IO.Path.Combine(GetHash(profiles[idx].name), "profile.dat"));
            Directory.Delete(System.IO.Path.Combine(GetSaveDirectory(), GetHash(profiles[idx].name)));

            // The list copy keeps the order of the remaining profiles; for example, removing index
            // 1 from [A, B, C] gives [A, C].
            List<UserProfile> list = new List<UserProfile>(profiles);
            list.RemoveAt(idx);
            profiles = list.ToArray();          
            Save();
        }

        public void CreateProfile(string name)
        {
            UserProfile profile = new UserProfile(name);
            Directory.CreateDirectory(profile.GetDirectory());
            Array.Resize(ref profiles, profiles.Length + 1);
            profiles[profiles.Length - 1] = profile;
            Save();
        }

        public void Save()
        {
            string[] names = new string[profiles.Length];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = profiles[i].name; 
            }

            // The name list is written first; the constructor reads it to decide which profile
            // folders to open.
            BinarySerializer.Serialize(GetSaveDirectory() + "profiles.dat", names);

            for (int i = 0; i < profiles.Length; i++)
            {
                BinarySerializer.Serialize(GetSaveDirectory() + System.IO.Path.Combine(GetHash(profiles[i].name), "profile.dat"), profiles[i]);               
            }

            BinarySerializer.Serialize(GetSaveDirectory() + "settings.dat", storage);
        }
        
        /// <summary>
        /// Falls back from the selected profile to the first one, and then, with forceCreate, to a
        /// new profile named test that is saved at once; it returns null only when forceCreate is
        /// false and there are no profiles.
        /// </summary>
        public UserProfile GetCurrentProfile(bool forceCreate = true)
        {
            for (int i = 0; i < profiles.Length; i++)
            {
                if (profiles[i].selected)
                {
                    return profiles[i];
                }
            }

            if (profiles.Length > 0)
            {
                return profiles[0]; 
            }
            else
            {            
                if (forceCreate)
                {
                    CreateProfile("test"); 
                    return profiles[0]; 
                }
            }

            return null; 
        }

        /// <summary>
        /// The hash comes from the name's MD5, so every run finds the same folder; two names can
        /// share a hash and so share a folder. Negation keeps the folder name free of a minus sign,
        /// e.g. -123 becomes "123"; int.MinValue stays negative.
        /// </summary>
        public static string GetHash(string profileName)
        {
            int nameHash = BitConverter.ToInt32(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(profileName)), 0);
            return nameHash < 0 ? (-nameHash).ToString() : nameHash.ToString();
        }

        public void Reload()
        {
            // Unlike the constructor, this reads the files without the serializer's check, and the
            // as casts give null entries for files that hold another type.
            if (File.Exists(GetSaveDirectory() + "profiles.dat"))
            {
                string[] names = BinarySerializer.Deserialize(GetSaveDirectory() + "profiles.dat") as string[];
                profiles = new UserProfile[names.Length];

                for (int i = 0; i < names.Length; i++)
                {
                    profiles[i] = BinarySerializer.Deserialize(GetSaveDirectory() + System.IO.Path.Combine(GetHash(names[i]), "profile.dat")) as UserProfile;
                }
            }
        }

        public UserProfile GetProfile(string name)
        {
            for (int i = 0; i < profiles.Length; i++)
            {
                // Both sides are lowercased, so "Anna" finds a profile saved as "ANNA"; the first
                // match wins.
                if (profiles[i].name.ToLower() == name.ToLower())
                {
                    return profiles[i]; 
                }
            }

            return null;
        }

        public void SelectProfile(UserProfile profile)
        {
            // Sets the flag on the matching profile and clears it on all the others; a profile
            // that is not in the array leaves none selected.
            for(int i = 0; i < profiles.Length; i++)
            {
                if (profiles[i] == profile)
                {
                    profile.selected = true;
                }
                else
                {
                    profiles[i].selected = false; 
                }
            }
        }

        public void Clear()
        {
            // The recursive delete removes profiles.dat, settings.dat and every profile folder;
            // storage in memory is not reset, so a later Save writes it back.
            Directory.Delete(GetSaveDirectory(), true);
            profiles = new UserProfile[0];
        }

        public static UserProfileManager GetInstance()
        {
            if (instance == null)
            {
                new UserProfileManager();
            }

            return instance;
        }

        /// <summary>
        /// The value is unboxed with a direct cast, so it must have been stored as a float; an int
        /// stored under the same key throws InvalidCastException. A missing key gives 0.
        /// </summary>
        public static float GetStorageFloat(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (float)storage[key];
            }
            else
            {
                return 0f; 
            }
        }

        public static int GetStorageInt(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (int)storage[key];
            }
            else
            {
                return 0;
            }
        }

        public static bool GetStorageBool(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (bool)storage[key];
            }
            else
            {
                return false;
            }
        }

        public static string GetStorageString(string key)
        {
            if (storage.ContainsKey(key))
            {
                return (string)storage[key];
            }
            else
            {
                // A missing key gives an empty string rather than null.
                return string.Empty;
            }
        }
    }
}
