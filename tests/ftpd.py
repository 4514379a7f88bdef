# Debian's pyftpdlib on 127.0.0.1 for the tests: one user with one folder. Mono's FtpWebRequest
# asks SIZE without switching to binary first, which pyftpdlib refuses in ASCII mode, so SIZE
# here answers in binary mode as the .NET client expects.
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

class Handler(FTPHandler):
    def ftp_SIZE(self, path):
        self._current_type = 'i'
        return FTPHandler.ftp_SIZE(self, path)

port, folder, user, password = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
authorizer = DummyAuthorizer()
authorizer.add_user(user, password, folder, perm='elradfmwMT')
Handler.authorizer = authorizer
FTPServer(('127.0.0.1', port), Handler).serve_forever()
