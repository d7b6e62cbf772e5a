/*
 * Provides value-equality keys for Hashtable lookups and a collection that groups item ids by
 * period and scenario. Key supplies small base-5 hash helpers; DoubleIntKey uses its two ints for
 * both GetHashCode and Equals, and PeriodScenarioKey names them Period and Scenario.
 * CItemsByPeriodScenario fills a Hashtable from PeriodScenarioKey to a set of item ids through
 * Add, then turns it into a where clause that ORs one sub-clause per pair.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using ABCTYPESLib;

namespace garretra.abcm.Datatier.BTDBInterfaces.Helpers
{
	/// <summary>
	/// Summary description for Key.
	/// </summary>
    internal abstract class Key
    {

        public Key()
        {
        }

        /// <summary>
        /// Computes a*5+b, so hash(2,3) = 13; different pairs can collide, such as (0,5) and (1,0)
        /// both giving 5, and Equals then tells them apart.
        /// </summary>
        protected int hash( int a, int b )
        {
            return a * 5 + b;
        }

        protected int hash( int x, int y, int z )
        {
            return ( x * 5 + y ) * 5 + z;
        }

        /// <summary>
        /// Folds the list left to right with result*5+val, so an empty list gives 0 and [1,2,3]
        /// gives 38, the same as the three-int overload; each element must be a boxed int or the
        /// cast throws.
        /// </summary>
        protected int hash( ArrayList vec )
        {
            int result = 0;
            System.Collections.IEnumerator iter = vec.GetEnumerator();
            while ( iter.MoveNext() )
            {
                int val = ( int )iter.Current;
                result = 5 * result + val;
            }
            return result;
        }

        private void hash_mix( ref int a, ref int b, ref int c )
        {
            a -= b; a -= c; a ^= ( c >> 13 );
            b -= c; b -= a; b ^= ( a << 8 );
            c -= a; c -= b; c ^= ( b >> 13 );
            a -= b; a -= c; a ^= ( c >> 12 );
            b -= c; b -= a; b ^= ( a << 16 );
            c -= a; c -= b; c ^= ( b >> 5 );
            a -= b; a -= c; a ^= ( c >> 3 );
            b -= c; b -= a; b ^= ( a << 10 );
            c -= a; c -= b; c ^= ( b >> 15 );
        }

    }

    internal class DoubleIntKey : Key
    {
        protected int m_nFirst;
        protected int m_nSecond;

        public DoubleIntKey( int nFirst, int nSecond )
        {
            m_nFirst = nFirst;
            m_nSecond = nSecond;
        }

        public override int GetHashCode()
        {
            return hash( m_nFirst, m_nSecond );
        }

        /// <summary>
        /// Compares the same two fields GetHashCode uses, so equal keys always hash alike, as
        /// Hashtable requires.
        /// </summary>
        public override bool Equals( object obj )
        {
            DoubleIntKey k2 = ( DoubleIntKey )obj;
            return ( m_nFirst == k2.m_nFirst ) && ( m_nSecond == k2.m_nSecond );
        }
    }

    internal class PeriodScenarioKey : DoubleIntKey
    {
        public PeriodScenarioKey( int nPeriodId, int nScenarioId )
            : base( nPeriodId, nScenarioId )
        {
        }

        public PeriodScenarioKey( short nPeriodId, short nScenarioId )
            : base( nPeriodId, nScenarioId )
        {
        }

        /// <summary>
        /// Changing Period or Scenario on a key already stored in a Hashtable changes its hash, and
        /// an equal key can then no longer find that entry.
        /// </summary>
        public int Period
        {
            get { return m_nFirst; }
            set { m_nFirst = value; }
        }

        public int Scenario
        {
            get { return m_nSecond; }
            set { m_nSecond = value; }
        }

        public override string ToString()
        {
            return String.Format( CultureInfo.InvariantCulture,
                "Period: {0}, Scenario: {1}", m_nFirst, m_nSecond );
        }
    }

    //
    // a collection to store <period,scenario,item id> tuples
    //
    internal class CItemsByPeriodScenario
    {
        /// <summary>
        /// Maps each PeriodScenarioKey to an inner Hashtable whose keys and values are the same
        /// item id, used as a set; duplicate Adds are ignored by the null check below.
        /// </summary>
        Hashtable m_htPsToItems;

        public CItemsByPeriodScenario()
        {
            m_htPsToItems = new Hashtable();
        }

        public void Add( int nPeriodId, int nScenarioId, int nItemId )
        {
            PeriodScenarioKey key = new PeriodScenarioKey( nPeriodId, nScenarioId );
            Hashtable htIdToId = ( Hashtable )m_htPsToItems[ key ];
            if ( htIdToId == null )
            {
                htIdToId = new Hashtable();
                m_htPsToItems.Add( key, htIdToId );
            }
            if ( htIdToId[ nItemId ] == null )
            {
                htIdToId.Add( nItemId, nItemId );
            }
        }

        public bool IsEmpty()
        {
            return m_htPsToItems.Count == 0;
        }

        public garretra.abcm.Datatier.QG.WhereClause GenerateQGWhereClause( EProperty ePropItem )
        {
            garretra.abcm.Datatier.QG.WhereClause whereClause = new garretra.abcm.Datatier.QG.WhereClause();
            garretra.abcm.Datatier.QG.WhereClauseCollection subClauses = whereClause.SubClauses;

            // Hashtable enumeration order is not fixed, so the order of sub-clauses and of ids can
            // differ between calls.
            foreach ( PeriodScenarioKey key in m_htPsToItems.Keys )
            {
                garretra.abcm.Datatier.QG.WhereClause psWhere = new garretra.abcm.Datatier.QG.WhereClause();
                psWhere.AddCompareCondition( ETables.ModelObject, EProperty.Period, key.Period,
                    false, garretra.abcm.Datatier.QG.CompareOperator.Equal );
                psWhere.AddCompareCondition( ETables.ModelObject, EProperty.Scenario, key.Scenario,
                    false, garretra.abcm.Datatier.QG.CompareOperator.Equal );
                Hashtable htIdToId = ( Hashtable )m_htPsToItems[ key ];
                ArrayList idList = new ArrayList();
                foreach ( int nItemId in htIdToId.Keys )
                {
                    idList.Add( nItemId );
                }
                // cannot call AddINCondition with array of size 1
                if ( idList.Count > 1 )
                {
                    psWhere.AddINCondition( ETables.ModelObject, ePropItem, idList.ToArray( typeof( int ) ) );
                }
                else
                {
                    // Add never creates an inner table without inserting an id, so the list holds
                    // at least one element here and idList[0] exists.
                    psWhere.AddCompareCondition( ETables.ModelObject, ePropItem, idList[ 0 ],
                        false, garretra.abcm.Datatier.QG.CompareOperator.Equal );
                }

                subClauses.Add( psWhere );
            }

            // Only the outer clause is set to Or: after Add(1,2,10), Add(1,2,11) and Add(3,4,10),
            // it holds one sub-clause for period 1, scenario 2 with ids 10 and 11, and another for
            // period 3, scenario 4 with id 10.
            whereClause.Relationship = garretra.abcm.Datatier.QG.WhereClauseRelationship.Or;
            return whereClause;
        }
    }
}
