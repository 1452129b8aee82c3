namespace BaseAdapterTransport.Core.Transport.Impl
{
    /// <summary>Попытка подключения к устройству.</summary>
    public class CryptoUsb : CryptoWebPort
    {
        /// <summary>Инициализирует новый экземпляр класса <see cref="CryptoUsb"/>.</summary>
        /// <param name="transport">Транспортный канал.</param>
        /// <param name="md5">md5 для пароля.</param>
        public CryptoUsb(ITransportChannel transport, byte[] md5)
            : base(transport, md5, true)
        {
        }

        #region Реализация абстрактных методов.

        /// <summary>Получить данные для пакета 1.</summary>
        /// <returns>Пакет.</returns>
        protected override byte[] GetPack1()
        {
            // The four client random bytes sit at offsets 3 to 6. The last byte is filled with
            // GetXOR only after the others are set.
            var result = new byte[] { 0x86, 0x06, 0x01, this.clientRnd[0], this.clientRnd[1], this.clientRnd[2], this.clientRnd[3], 0x00 };
            result[result.Length - 1] = CryptoWebPort.GetXOR(result, result.Length - 1);
            return result;
        }

        /// <summary>Получить данные для пакета 2.</summary>
        /// <param name="md5PassHashed">MD5 хэш сессии и md5 пароля.</param>
        /// <returns>Пакет.</returns>
        protected override byte[] GetPack2(byte[] md5PassHashed)
        {
            // Two header bytes, 16 hash bytes and one check byte. md5PassHashed needs at least 16
            // bytes; extra bytes are ignored.
            var result = new byte[19];
            result[0] = 0x91;
            result[1] = 0x07;

            for (var i = 0; i < 16; i++)
                result[2 + i] = md5PassHashed[i];
            result[18] = CryptoWebPort.GetXOR(result, 18);
            return result;
        }

        /// <summary>Проверить ответ на пакет 1.</summary>
        /// <param name="response">Данные.</param>
        /// <param name="serverRandom">Случайное число сервера.</param>
        /// <returns>Успешно или нет.</returns>
        protected override bool CheckResponseForStep1(byte[] response, out byte[] serverRandom)
        {
            serverRandom = null;
            // The reply must be exactly 8 bytes with the high bit of the first byte set, and its
            // last byte must match GetXOR of the rest. The server random is taken from offsets 3
            // to 6, the same place the client random holds in pack 1.
            if (response != null &&
                response.Length == 8 &&
                (response[0] & 0x80) != 0 &&
                (CryptoWebPort.GetXOR(response, response.Length - 1) == response[7]))
            {
                serverRandom = new[]
                                            {
                                                    response[3],
                                                    response[4],
                                                    response[5],
                                                    response[6]
                                            };
                return true;
            }
            return false;
        }

        #endregion
    }
}
