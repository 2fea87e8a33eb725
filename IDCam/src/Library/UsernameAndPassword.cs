/*
 * Holds one username and password pair and reads lists of them from an encrypted file. FromFile
 * decrypts the whole file with the class's static key, splits the text at ";" and passes each
 * trimmed entry to FromString, which splits it at ":". ToString writes the same
 * "username:password" form back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using evdaro.Encryption;

namespace IDCam.Library
{
    internal class UsernameAndPassword
    {
        private string username;

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        private string password;

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        private static String Key = "evdaroevdaro";

        internal static UsernameAndPassword FromString(string value)
        {
            UsernameAndPassword result = new UsernameAndPassword();
            // Empty parts are dropped, so ":b" gives Username "b" and no password, and "a:b:c"
            // keeps "a" and "b" and ignores "c".
            string[] splitt = value.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (splitt.Length >= 1)
            {
                result.Username = splitt[0];
            }
            if (splitt.Length >= 2)
            {
                result.Password = splitt[1];
            }
            return result;
        }

        internal static List<UsernameAndPassword> FromFile(string file)
        {
            List<UsernameAndPassword> result = new List<UsernameAndPassword>();
            // If reading or decrypting fails, the message goes to the console and an empty list is
            // returned.
            try
            {
                string[] allUsernamesAndPasswords = evdaro.Encryption.Encryption.Decrypt(File.ReadAllText(file), Key).Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var usernameAndPassword in allUsernamesAndPasswords)
                {
                    if (!String.IsNullOrWhiteSpace(usernameAndPassword))
                    {
                        result.Add(FromString(usernameAndPassword.Trim()));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return result;
        }

        internal static bool Contains(string username, List<UsernameAndPassword> list)
        {
            // The match is exact and case-sensitive, and duplicate names are allowed; only their
            // presence is checked.
            return list.FirstOrDefault(l => l.Username == username) != null;
        }

        public override string ToString()
        {
            return Username + ":" + Password;
        }
    }
}
