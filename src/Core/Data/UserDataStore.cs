namespace Core.Data
{
    /// <summary>
    /// The player's saved data: name, character, rank and experience, kept through Prefs.
    /// </summary>
    public class UserDataStore
    {
        const string KeyName = "UserName";
        const string KeyCharacterID = "UserCharacterID";
        const string KeyRank = "UserRank";
        const string KeyExp = "UserExp";
        const string DefaultName = "PLAYER";
        /// <summary>
        /// Reaching rank N takes N times this much experience.
        /// </summary>
        const int ExpPerRank = 100;

        string userName = DefaultName;
        int characterID = 0;
        int rank = 0;
        int exp = 0;

        public void LoadData()
        {
            userName = Prefs.GetString(KeyName, DefaultName);
            characterID = Prefs.GetInt(KeyCharacterID, 0);
            rank = Prefs.GetInt(KeyRank, 0);
            exp = Prefs.GetInt(KeyExp, 0);
        }

        public void SaveData()
        {
            Prefs.SetString(KeyName, userName);
            Prefs.SetInt(KeyCharacterID, characterID);
            Prefs.SetInt(KeyRank, rank);
            Prefs.SetInt(KeyExp, exp);
        }

        /// <summary>
        /// Resets the values in memory only; the saved prefs stay until they are deleted.
        /// </summary>
        public void Clear()
        {
            userName = DefaultName;
            characterID = 0;
            rank = 0;
            exp = 0;
        }

        public string GetName() { return userName; }
        public int GetCharacterID() { return characterID; }
        public int GetRank() { return rank; }
        public int GetExp() { return exp; }

        public void SetName(string name)
        {
            userName = name;
            SaveData();
        }

        public void SetCharacterID(int id)
        {
            characterID = id;
            SaveData();
        }

        public void AddExp(int value)
        {
            exp += value;
        }

        /// <summary>
        /// The experience that reaching targetRank takes; 0 or less means the rank after the current one.
        /// </summary>
        public int GetRankUpRequired(int targetRank)
        {
            if (targetRank <= 0)
            {
                targetRank = rank + 1;
            }
            return ExpPerRank * targetRank;
        }

        /// <summary>
        /// Turns experience into ranks while it reaches the next requirement and keeps the rest.
        /// Example: 130 against 100 gives one rank and leaves 30.
        /// </summary>
        public void SetRankUp()
        {
            while (exp >= GetRankUpRequired(rank + 1))
            {
                exp -= GetRankUpRequired(rank + 1);
                rank++;
                AnalyticsService.RankUp(rank);
            }
        }
    }
}
