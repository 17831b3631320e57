namespace cyviDor.Util
{
    /// <summary>
    /// Mensajes de la aplicación. Los textos están en cyviDor.Resources.AppResources (inglés y español);
    /// ContactUsPage importa esta clase, que no necesita miembros propios.
    /// </summary>
    public static class UtilMessages
    {
    }
}
