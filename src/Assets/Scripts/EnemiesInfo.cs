/*
 * Loads enemy names grouped by country from the EnemiesInfo text resource and hands out random
 * name and country pairs. The constructor fills a country-to-names map once, and a failed load is
 * logged and leaves the map empty. GetEnemyInfos draws from a working copy of the countries and
 * removes most picks, so countries tend not to repeat until the pool runs out and is refilled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EnemiesInfo
{
    public struct EnemyInfo
    {
        public string name;
        public string country;
    }
    
    private Dictionary<string, List<string>> info;
    
    public EnemiesInfo()
    {
        info = new Dictionary<string, List<string>>();

        try
        {
            var enemiesInfoFile = Resources.Load<TextAsset>("EnemiesInfo");
            // Splits on the newline character only, so any carriage return stays at the end of a
            // line's text.
            var lines = enemiesInfoFile.text.Split("\n"[0]);

            // Each record is three lines: name, country, then a line that is skipped. The bound
            // stops before a record that lacks its country line; for example, 7 lines give records
            // at 0 and 3 only.
            for (int i = 0; i < lines.Length - 1; i += 3)
            {
                var name = lines[i];
                var country = lines[i + 1];

                if (!info.ContainsKey(country))
                {
                    info[country] = new List<string>();
                }

                info[country].Add(name);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Couldn't read the enemies info file");
            Debug.LogError(e.Message);
        }
    }

    public List<EnemyInfo> GetEnemyInfos(int numEnemies)
    {
        var list = new List<EnemyInfo>();
        
        List<string> countries = new List<string>();
        
        countries.AddRange(info.Keys);
        
        for (int i = 0; i < numEnemies; ++i)
        {
            // Refilling the pool when it is empty lets numEnemies exceed the number of countries.
            if (countries.Count == 0)
            {
                countries.AddRange(info.Keys);
            }
            // The integer Random.Range excludes its upper bound, so n is always a valid index.
            int n = UnityEngine.Random.Range(0, countries.Count);
            string country = countries[n];

            int index = UnityEngine.Random.Range(0, info[country].Count);
            string name = info[country][index];
            
            list.Add(new EnemyInfo{ name = name, country = countries[n]});

            // About 70% chance to remove it from the list
            if (UnityEngine.Random.Range(0, 100) <= 70)
            {
                countries.RemoveAt(n);
            }
        }

        return list;
    }
}
