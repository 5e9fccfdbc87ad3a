/*
 * Holds Facebook profile fields; the strings start empty and Photo starts null.
 */
using UnityEngine;

namespace SocialsLowLevel
{
    public class FacebookUserInfo
    {
        public Sprite Photo;

        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        public string Email = string.Empty;
    }
}
