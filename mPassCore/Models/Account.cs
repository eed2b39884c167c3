/*
 * Stored account record. ImageThumbnail and Strength are display-only: TransformAccount fills them
 * on a copy, and DeformAccount clears them before the copy is sent.
 */
using System;

namespace mPassCore.Models
{
    public class Account
    {
        public string Id { get; set; }
        public string AccountName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string ImageURL { get; set; }
        public string ImageData { get; set; }
        public string ImageThumbnail { get; set; }
        public string Category { get; set; }
        public string Hex { get; set; }
        public string UserEmail { get; set; }
        public bool IsFavorite { get; set; }
        public DateTime LastUpdated { get; set; }
        public string Strength { get; set; }
    }
}
