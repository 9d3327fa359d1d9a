/*
 * Maps ability types to prefabs set in the inspector. Awake stores the latest awoken manager in
 * the static instance, and GetAbilityPrefab searches the array in order, returning the first
 * matching entry's object or null when no entry matches.
 */
using UnityEngine;

namespace Warrior.Ability
{
    [System.Serializable]
    public class AbilityData
    {
        public EAbilityType AbilityType;
        public GameObject AbilityObject;
    }

    public class AbilityManager : MonoBehaviour
    {
        public static AbilityManager instance;

        public AbilityData[] AbilityData;
        
        void Awake()
        {
            instance = this;
        }

        public GameObject GetAbilityPrefab(EAbilityType a_abilityType)
        {
            foreach (AbilityData data in AbilityData)
            {
                if (data.AbilityType == a_abilityType)
                    return data.AbilityObject;
            }
            
            return null;
        }
    }
}
