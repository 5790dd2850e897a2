/*
 * Entity for one user: a 64-bit Id with creation and last-login values, each held as a timestamp
 * and a day number. Every setter is private. Both the full constructor and later edits go through
 * Update, which applies only the non-null arguments.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obravel.UserRetention.DAL.Repository.Models
{
    public class User
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor that lets Entity Framework build instances from rows.
        /// </summary>
        protected User()
        {
        }

        /// <summary>
        /// Every field other than Id stays 0.
        /// </summary>
        public User(long id)
        {
            Id = id;
        }

        public User(long id, int createdAt, int createdAtDay, int lastLoginedAt, int lastLoginedAtDay) : this(id)
        {
            Update(createdAt, createdAtDay, lastLoginedAt, lastLoginedAtDay);
        }

        #endregion

        #region Properties

        /// <summary>
        /// DatabaseGeneratedOption.None means the caller supplies the Id.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; private set; }

        public int CreatedAt { get; private set; }

        public int CreatedAtDay { get; private set; }

        public int LastLoginedAt { get; private set; }

        public int LastLoginedAtDay { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each null argument keeps its field. Take a user with CreatedAt 10 and LastLoginedAtDay
        /// 2: Update(null, null, null, 3) changes only LastLoginedAtDay, to 3.
        /// </summary>
        public void Update(int? createdAt, int? createdAtDay, int? lastLoginedAt, int? lastLoginedAtDay)
        {
            CreatedAt = createdAt ?? CreatedAt;
            CreatedAtDay = createdAtDay ?? CreatedAtDay;
            LastLoginedAt = lastLoginedAt ?? LastLoginedAt;
            LastLoginedAtDay = lastLoginedAtDay ?? LastLoginedAtDay;
        }

        #endregion
    }
}
