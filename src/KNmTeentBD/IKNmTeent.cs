/*
 * Declares the COM-visible members that let a COM client point the component at an application
 * server and call the remote data bridge operations, passing loosely typed object values that the
 * implementing class converts for the service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmTeentBD
{
    [ComVisible(true)]
    [Guid("C0DC74E6-3421-4050-BACC-A8083EF27C10")]
    public interface IKNmTeent
    {
        /// <summary>
        /// Must be called before any other member, since it creates the channel they use.
        /// </summary>
        void Set_Appserver(string servidor, string puerto);

        #region ServiceReference.IDataBridgeService

        /// <summary>
        /// Program login
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Busca path de un programa desde un arreglo
        /// </summary>
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }
}
