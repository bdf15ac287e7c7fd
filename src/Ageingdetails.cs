/*
 * Declares one part of the partial class Ageingdetails, a BllDisposable subclass with an empty
 * public constructor.
 */
using Oracle.ManagedDataAccess.Client;
using OracleParameter = Oracle.ManagedDataAccess.Client.OracleParameter;

namespace Ageing{
    public partial class Ageingdetails:BLL.BllDisposable{
        public Ageingdetails(){ }
        
    }
}
