using System;
using System.Collections.Generic;
using System.Text;

namespace Alvorio
{
    /// <summary>
    /// One file listed by the manifest; Modo "F" is fixed and hash-checked, "I" is writable and
    /// only has to exist.
    /// </summary>
    class EntradaArquivo
    {
        public string Caminho, Hash, Modo;
        public long Tamanho, TamanhoGz;
    }

    /// <summary>
    /// The update manifest: UTF-8 lines of tab-separated fields; empty lines and lines starting
    /// with "#" are skipped, and blocked names are kept lower-cased.
    /// </summary>
    class Manifesto
    {
        public string Site = "", Versao = "";
        public List<string> Noticias = new List<string>();
        public List<EntradaArquivo> Arquivos = new List<EntradaArquivo>();
        public List<string> Remover = new List<string>();
        public HashSet<string> ProcessosBloqueados = new HashSet<string>();
        public HashSet<string> JanelasBloqueadas = new HashSet<string>();
        public HashSet<string> ModulosBloqueados = new HashSet<string>();

        /// <summary>
        /// Parses SITE, VERSAO, NOTICIA, ARQUIVO (mode, sha256, size, gz size, path), REMOVER,
        /// PROCESSO, JANELA and MODULO lines; unknown or short lines are ignored.
        /// </summary>
        public static Manifesto Ler(byte[] dados)
        {
            Manifesto m = new Manifesto();
            foreach (string linha in Encoding.UTF8.GetString(dados).Split('\n'))
            {
                string l = linha.TrimEnd('\r');
                if (l.Trim() == "" || l.StartsWith("#")) continue;
                string[] p = l.Split('\t');
                if (p.Length < 2) continue;
                switch (p[0])
                {
                    case "SITE": m.Site = p[1]; break;
                    case "VERSAO": m.Versao = p[1]; break;
                    case "NOTICIA": m.Noticias.Add(p[1]); break;
                    case "REMOVER": m.Remover.Add(p[1]); break;
                    case "PROCESSO": m.ProcessosBloqueados.Add(p[1].ToLowerInvariant()); break;
                    case "JANELA": m.JanelasBloqueadas.Add(p[1].ToLowerInvariant()); break;
                    case "MODULO": m.ModulosBloqueados.Add(p[1].ToLowerInvariant()); break;
                    case "ARQUIVO":
                        if (p.Length < 6) break;
                        m.Arquivos.Add(new EntradaArquivo { Modo = p[1], Hash = p[2].ToLowerInvariant(), Tamanho = long.Parse(p[3]), TamanhoGz = long.Parse(p[4]), Caminho = p[5] });
                        break;
                }
            }
            return m;
        }
    }
}
