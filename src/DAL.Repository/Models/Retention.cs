/*
 * Entity for one retention row: a count stored under the (Date, Number) key. Every setter is
 * private, so after construction only Update can change a value, and only the count.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Obravel.UserRetention.DAL.Repository.Models
{
    public class Retention
    {
        #region Constructors

        /// <summary>
        /// Parameterless constructor that lets Entity Framework build instances from rows.
        /// </summary>
        protected Retention()
        {
        }

        public Retention(int date, int number) : this(date, number, 0)
        {
        }

        public Retention(int date, int number, int count)
        {
            Date = date;
            Number = number;
            Count = count;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Column order sets the key order to Date then Number; DatabaseGeneratedOption.None means
        /// the code supplies the values.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Date { get; private set; }

        [Key]
        [Column(Order = 1)]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Number { get; private set; }

        public int Count { get; private set; }

        #endregion

        #region Public Methods

        public void Update(int? count)
        {
            // A null argument keeps the current count; for example, Update(null) on a count of 5
            // leaves 5.
            Count = count ?? Count;
        }

        #endregion
    }
}
