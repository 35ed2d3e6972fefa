#!/usr/bin/env python3
"""Stand-in for the Alvorio update server, which is not part of this project.

  servidor.py servir PASTA PORTA
      serves PASTA over HTTP on 127.0.0.1:PORTA, honouring "Range: bytes=N-" with 206.
  servidor.py publicar JOGO PASTA [CABECALHO]
      publishes the game files under JOGO into PASTA: files/<sha256>.gz for each file, and
      manifest.txt with the lines of CABECALHO (SITE, VERSAO, NOTICIA...) followed by one
      "ARQUIVO F sha256 size gzsize path" line a file.

The private key of the update manifest is nobody's here, so the manifest.sig it writes is
base64 but no valid signature: the launcher must refuse this server's manifest.
"""
import base64
import gzip
import hashlib
import http.server
import os
import sys


class Tratador(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        caminho = self.translate_path(self.path)
        if not os.path.isfile(caminho):
            self.send_error(404)
            return
        with open(caminho, "rb") as f:
            dados = f.read()
        inicio = 0
        faixa = self.headers.get("Range", "")
        if faixa.startswith("bytes=") and faixa[6:].split("-")[0].isdigit():
            inicio = int(faixa[6:].split("-")[0])
        if inicio >= len(dados) > 0:
            self.send_error(416)
            return
        self.send_response(206 if inicio else 200)
        if inicio:
            self.send_header("Content-Range", "bytes %d-%d/%d" % (inicio, len(dados) - 1, len(dados)))
        self.send_header("Content-Length", str(len(dados) - inicio))
        self.end_headers()
        self.wfile.write(dados[inicio:])

    def log_message(self, formato, *args):
        pass


def publicar(jogo, pasta, cabecalho=None):
    os.makedirs(os.path.join(pasta, "files"), exist_ok=True)
    linhas = []
    if cabecalho:
        with open(cabecalho, encoding="utf-8") as f:
            linhas = [l.rstrip("\r\n") for l in f if l.strip()]
    for raiz, _, nomes in os.walk(jogo):
        for nome in sorted(nomes):
            arquivo = os.path.join(raiz, nome)
            with open(arquivo, "rb") as f:
                dados = f.read()
            sha = hashlib.sha256(dados).hexdigest()
            gz = gzip.compress(dados)
            with open(os.path.join(pasta, "files", sha + ".gz"), "wb") as f:
                f.write(gz)
            relativo = os.path.relpath(arquivo, jogo).replace(os.sep, "/")
            linhas.append("\t".join(["ARQUIVO", "F", sha, str(len(dados)), str(len(gz)), relativo]))
    with open(os.path.join(pasta, "manifest.txt"), "w", encoding="utf-8", newline="\n") as f:
        f.write("\n".join(linhas) + "\n")
    with open(os.path.join(pasta, "manifest.sig"), "w") as f:
        f.write(base64.b64encode(bytes(384)).decode() + "\n")


if __name__ == "__main__":
    if len(sys.argv) == 4 and sys.argv[1] == "servir":
        os.chdir(sys.argv[2])
        http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[3])), Tratador).serve_forever()
    elif len(sys.argv) in (4, 5) and sys.argv[1] == "publicar":
        publicar(*sys.argv[2:])
    else:
        sys.exit(__doc__)
